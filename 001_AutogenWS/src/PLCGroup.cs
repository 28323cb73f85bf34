using System;
using System.Collections.Generic;

namespace Autogen_WS {
    /// <summary>
    /// PLC组
    /// </summary>
    public class PLCGroup {
        /// <summary>
        /// PLC组版本
        /// </summary>
        public string Version = null;

        /// <summary>
        /// PLC
        /// </summary>
        public class PLCDevice {
            /// <summary>
            /// PLC名称
            /// </summary>
            public string PlcName;

            /// <summary>
            /// PLC通讯地址
            /// </summary>
            public string EP;
        };

        /// <summary>
        /// PLC变量
        /// </summary>
        public class PLCVariable {
            /// <summary>
            /// PLC序号
            /// </summary>
            public int DeviceIndex;

            /// <summary>
            /// PLC操作模式
            /// </summary>
            public string Mode;

            /// <summary>
            /// PLC寄存器内存地址
            /// </summary>
            public int Addr;

            /// <summary>
            /// PLC寄存器类型
            /// </summary>
            public string Type;

            /// <summary>
            /// 输出换算比
            /// </summary>
            public double Scale;

            /// <summary>
            /// 所属对象
            /// </summary>
            public string OwnerName;

            /// <summary>
            /// 属性名
            /// </summary>
            public string PropertyName;

            /// <summary>
            /// 寄存器地址
            /// </summary>
            public string RegAddr;
        };

        /// <summary>
        /// PLC
        /// </summary>
        public List<PLCDevice> Devices = new List<PLCDevice>();

        /// <summary>
        /// PLC变量
        /// </summary>
        public List<PLCVariable> Variables = new List<PLCVariable>();
    }

}
