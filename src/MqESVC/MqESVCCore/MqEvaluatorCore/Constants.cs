/*
 * Shared settings for the evaluator: the sleep slice and default interval used by its loop, plus
 * the folder, file name, namespace, XPath and attribute names used to read session data from an
 * XML file.
 */
using System.Runtime.InteropServices;

namespace MqEvaluatorCore
{
    [ComVisible(false)]
    public class Constants
    {
        /// <summary>
        /// Milliseconds; caps each sleep so a stop request is seen within about five seconds.
        /// </summary>
        public static readonly int MaxSleepTime = 5000;
        /// <summary>
        /// Minutes.
        /// </summary>
        public static readonly int DefaultFrequency = 1;

        public static readonly string PelsaVikService = @"PelsaVik\Service";
        public static readonly string CenServiceFile = @"CenService.xml";
        public static readonly string zNameSpace = "z";
        public static readonly string zNameSpaceValue = "#RowsetSchema";
        public static readonly string xpathSessionData = "//z:row";
        public static readonly string zUserName = "tUser";
        public static readonly string zPassword = "tPsw";
        public static readonly string xSessionInfo = "tSessionInfo";
        
        public Constants()
        {
        }
    }
}
