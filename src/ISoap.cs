namespace MelraBex
{
    /// <summary>
    /// A SOAP service that a record's XML is sent to. SoapPostDataURL sets the four inputs, then
    /// calls Execute, which returns the result text.
    /// </summary>
    public interface ISoap
    {
        string cafNo { get; set; }
        string transId { get; set; }
        string inputString { get; set; }
        string headers { get; set; }

        string Execute();
    }
}
