namespace Autogen_WS
{
    /// <summary>
    /// WS属性数据
    /// </summary>
    public class WS_ItemInfo
    {
        /// <summary>
        /// 备注
        /// </summary>
        public string propDescription;

        /// <summary>
        /// 属性名
        /// </summary>
        public string propName;

        /// <summary>
        /// 类型名, bool表示布尔型。
        /// </summary>
        public string typeName;

        /// <summary>
        /// PLC寄存器类型,如DM0等
        /// </summary>
        public string regType;

        /// <summary>
        /// 所属对象名，如K285_QH01，K285_QH02等
        /// </summary>
        public string objectName;

        /// <summary>
        /// PLC寄存器地址
        /// </summary>
        public string regAddr;

        /// <summary>
        /// 换算比例
        /// </summary>
        public double scale = 1;

        /// <summary>
        /// 是否出错
        /// </summary>
        public bool isError = false;
        
        /// <summary>
        /// 在PLC设备列表中的下标。
        /// </summary>
        public int plcIndex = 0;

        /// <summary>
        /// 对应的MB地址
        /// </summary>
        public int mbAddr = -1;

        public WS_ItemInfo() {
            
        }

        /// <summary>
        /// 复制所有字段。
        /// </summary>
        /// <returns></returns>
        public WS_ItemInfo Clone() {
            // Every field is a string or a value type, so the copy shares nothing mutable with the
            // source. A new field must also be copied here, or the clone keeps its default.
            WS_ItemInfo nn = new WS_ItemInfo();
            nn.propDescription = this.propDescription;
            nn.propName = this.propName;
            nn.typeName = this.typeName;
            // Copied explicitly because the default scale is 1, not 0.
            nn.scale = this.scale;
            nn.isError = this.isError;
            nn.regAddr = this.regAddr;
            nn.plcIndex = this.plcIndex;
            nn.regType = this.regType;
            nn.mbAddr = this.mbAddr;
            nn.objectName = this.objectName;

            return nn;
        }


        public string GetPropertyType()
        {
            // Only the exact lowercase "bool" maps to bool. Anything else, including null or
            // "Bool", becomes float.
            if (typeName == "bool") return "bool";

            return "float";
        }



    }
}
