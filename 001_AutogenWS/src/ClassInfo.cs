namespace Autogen_WS {
    /// <summary>
    /// 类表中一条记录
    /// </summary>
    public class ClassInfo {
        /// <summary>
        /// 类名
        /// </summary>
        public string className;

        /// <summary>
        /// 表名
        /// </summary>
        public string tableName;

        /// <summary>
        /// 是否单例
        /// </summary>
        public bool isSingleton;

        /// <summary>
        /// 对象名
        /// </summary>
        public string objectName;
    }
}
