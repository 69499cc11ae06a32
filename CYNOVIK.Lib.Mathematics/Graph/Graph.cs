using System.Drawing.Imaging;
using System.Linq.Expressions;

using CYNOVIK.Lib.Utils;
using CYNOVIK.Lib.Mathematics;

namespace CYNOVIK.Lib.Mathematics.Graph
{
    /// <summary>
    /// 连通性-2D
    /// </summary>
    public enum Connectivity2D
    {
        /// <summary>
        /// 4连通
        /// </summary>
        Connectivity4,
        /// <summary>
        /// 8连通
        /// </summary>
        Connectivity8,
        /// <summary>
        /// These aliases share values with the members above, so they compare equal and ToString
        /// may print either name.
        /// </summary>
        C4 = Connectivity4,
        C8 = Connectivity8,
        NEIGH_8 = Connectivity8
    }

    /// <summary>
    /// 连通性-3D
    /// </summary>
    public enum Connectivity3D
    {
        Connectivity6,
        Connectivity26
    }
}
