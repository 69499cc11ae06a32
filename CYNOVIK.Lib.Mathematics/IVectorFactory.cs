using CYNOVIK.Lib.Utils;

namespace CYNOVIK.Lib.Mathematics
{
    /// <summary>
    /// 矢量工厂接口类
    /// </summary>
    public interface IVectorFactory
    {
        /// <summary>
        /// 创建矢量
        /// </summary>
        /// <param name="size">矢量大小</param>
        /// <returns>返回创建的向量</returns>
        float[] Create(int size);

        /// <summary>
        /// 释放矢量
        /// </summary>
        /// <param name="obj">目标矢量</param>
        void Dispose(float[] obj);
    }
}
