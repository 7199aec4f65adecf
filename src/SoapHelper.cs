using System;
using MelraBex.App_Code;

namespace MelraBex
{
    /// <summary>
    /// Gives the SOAP service object for a record's method name, compared ignoring case.
    /// </summary>
    public static class SoapHelper
    {
        public static ISoap GetObject(string methodName)
        {
            switch (methodName.ToLower())
            {
                case "gallaroservice":
                    return new GALLAROService();
                case "gallaropaymentservice":
                    return new GALLAROPaymentService();
                default:
                    throw new NotSupportedException("No SOAP service for method " + methodName);
            }
        }
    }
}
