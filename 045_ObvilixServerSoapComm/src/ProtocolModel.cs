/*
 * Plain data holders for two call shapes: each request carries a function name and untyped
 * parameters, and each response carries an HResult, a return value and output parameters.
 */
namespace Obvilix.Server.SoapComm
{
    public class EmbeddedSoapMethod
    {
        public string FunctionName { get; set; }
        public object[] Parameters { get; set; }

    }
    public class EmbeddedSoapMethodResponse
    {
        /// <summary>
        /// SoapSerializer sets this to -1 when the reply's HResult element is empty.
        /// </summary>
        public int HResult { get; set; }
        public object ReturnValue { get; set; }
        public object[] OutParams { get; set; }
    }
    public class UnencryptedSoapMethod
    {
        public string FunctionName { get; set; }
        public object[] Parameters { get; set; }
    }
    public class UnencryptedSoapMethodResponse
    {
        public int HResult { get; set; }
        public object ReturnValue { get; set; }
        public object[] OutParams { get; set; }
    }

}
