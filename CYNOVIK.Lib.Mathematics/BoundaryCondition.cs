using System.Linq.Expressions;

using CYNOVIK.Lib.Utils;

namespace CYNOVIK.Lib.Mathematics
{
    /// <summary>
    /// 边界条件枚举类
    /// </summary>
    public enum BoundaryCondition { Zero, Mirror, Clamp, Replicate = Clamp, BORDER = Mirror };
}
