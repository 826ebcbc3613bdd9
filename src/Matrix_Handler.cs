/*
 * Produces placement transforms, either assembled from three axis vectors and an insertion point
 * or read from an existing block reference's BlockTransform.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.HostApplicationServices;

namespace FenneTro {
    public class Matrix_Handler {

        public static Matrix3d BuildMatrix(Vector3d x, Vector3d y, Vector3d z, Point3d insertP)
        {
            Matrix3d mat = Matrix3d.Identity;
            // Row-major 4x4 values: the x, y and z vectors become the first three columns, the
            // insertion point is the translation column, and the bottom row is 0 0 0 1.
            var m = new double[]{
            x.X, y.X, z.X, insertP.X,
            x.Y, y.Y, z.Y, insertP.Y,
            x.Z, y.Z, z.Z, insertP.Z,
            0, 0, 0, 1};

            // If the Matrix3d constructor throws, the error is swallowed and the identity matrix
            // is returned.
            try
            {
                mat = new Matrix3d(m);
            }
            catch
            {
            }
            return mat;
        }
        public static bool TryGetTransMat(ObjectId objId, out Matrix3d transMat)
        {
            transMat = Matrix3d.Identity;
            // The transaction only reads and is never committed, so disposing it changes nothing.
            using (var trans = WorkingDatabase.TransactionManager.StartTransaction())
            {
                var bref = trans.GetObject(objId, OpenMode.ForRead) as BlockReference;

                if (bref == null)
                {
                    // For an id that is not a BlockReference, transMat stays identity and false is
                    // returned.
                    return false;
                }

                transMat = bref.BlockTransform;
                return true;
            }
        }
    }
}
