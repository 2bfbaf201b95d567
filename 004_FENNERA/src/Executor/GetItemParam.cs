/*
 * Selects a single handler for BaseExecutor.GetItem, either by module name or by ExecuteType; a
 * non-empty ModuleName makes GetItem ignore ExecuteType.
 */
using UnityEngine;
using UnityEngine.Networking;
using static System.Net.Mime.MediaTypeNames;

namespace FENNERA.Executor
{
    /// <summary>
    /// 获取处理器参数
    /// </summary>
    public sealed class GetItemParam
    {
        /// <summary>
        /// 模块名称(限定的处理器)
        /// </summary>
        public string ModuleName;
        /// <summary>
        /// 有的处理器(默认为全部处理)
        /// <para>设置模块名称后无效</para>
        /// </summary>
        public ExecuteType ExecuteType;

        private GetItemParam()
        {
        }

        public GetItemParam(string moduleName)
        {
            this.ModuleName = moduleName;
        }

        public GetItemParam(ExecuteType exeType)
        {
            this.ExecuteType = exeType;
        }

        /// <summary>
        /// Static factory: each call builds a new instance holding only the module name, unlike the
        /// chaining setters of AsyncParam.
        /// </summary>
        public static GetItemParam SetModuleName(string moduleName)
        {
            return new GetItemParam()
            {
                ModuleName = moduleName,
            };
        }

        public static GetItemParam SetExecuteType(ExecuteType exeType)
        {
            return new GetItemParam()
            {
                ExecuteType = exeType,
            };
        }
    }
}
