namespace Obvilix.Common.ServiceInfrastructure {

    //
    // Set the debug flags here.
    //
    public static class DebugHelper {
        /// <summary>
        /// Const, so its value is compiled into every assembly that reads it.
        /// </summary>
        public const bool IncludeExceptionDetailInFaults = false ; // This should be false always in final build
    }
}
