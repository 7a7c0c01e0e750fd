namespace ComponentSpace.SAML
{
    /// <summary>
    /// The Diagnostics class writes the SAML library's trace messages through System.Diagnostics.Trace.
    /// </summary>
    /// <remarks>
    /// Tracing is turned on by the boolean switch named ComponentSpace.SAML in the application configuration file.
    /// </remarks>
    internal static class Diagnostics
    {
        private static readonly global::System.Diagnostics.BooleanSwitch traceSwitch = new global::System.Diagnostics.BooleanSwitch("ComponentSpace.SAML", "SAML library tracing");

        /// <summary>
        /// Get whether tracing is enabled.
        /// </summary>
        public static bool TraceEnabled
        {
            get {return traceSwitch.Enabled;}
        }

        /// <summary>
        /// Write a trace message when tracing is enabled.
        /// </summary>
        /// <param name="message">The trace message.</param>
        public static void Trace(string message)
        {
            global::System.Diagnostics.Trace.WriteLineIf(traceSwitch.Enabled, message, "ComponentSpace.SAML");
        }
    }
}
