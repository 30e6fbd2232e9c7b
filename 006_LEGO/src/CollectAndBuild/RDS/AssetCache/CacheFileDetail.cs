using System;

namespace LEGO.CollectAndBuild.RDS.AssetCache {
    /// <summary>
    /// Cache 數據對象
    /// </summary>
    [Serializable]
    public class CacheFileDetail {
        /// <summary>
        /// 文件名稱
        /// </summary>
        public string filename;
        /// <summary>
        /// 失效時間 (UTC Format)
        /// </summary>
        public string expirationDate;
        /// <summary>
        /// 更新時間 (UTC Format)
        /// </summary>
        public string lastModifiedDate;
        /// <summary>
        /// 文件尺寸 (Byte)
        /// </summary>
        public int size;

        /// <summary>
        /// Only filename is required; the dates default to null and size to 0. Dates are stored as
        /// given, with no parsing or checking.
        /// </summary>
        public CacheFileDetail(string filename, string lastModifiedDate = null, string expirationDate = null,
            int size = 0) {
            this.filename = filename;
            this.expirationDate = expirationDate;
            this.lastModifiedDate = lastModifiedDate;
            this.size = size;
        }
    }
}
