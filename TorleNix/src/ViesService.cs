using System.IO;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace TorleNix;

public static class ViesService
{
    public const string Endpoint="https://ec.europa.eu/taxation_customs/vies/services/checkVatService";
    /// <summary>
    /// One shared client is reused across checks unless a transport is passed in.
    /// </summary>
    static readonly HttpClient Client=new();
    public static async Task<ViesResult> CheckAsync(VatCheck vat,HttpClient? transport=null)
    {
        var checkedAt=DateTimeOffset.UtcNow;var localRequestId=Guid.NewGuid().ToString("N");
        // Country and number are escaped so characters like < or & cannot break the envelope, and
        // the request hash covers this exact text.
        var soap=$"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">\n  <soap:Body>\n    <checkVat xmlns=\"urn:ec.europa.eu:taxud:vies:services:checkVat:types\">\n      <countryCode>{SecurityElement.Escape(vat.Country)}</countryCode>\n      <vatNumber>{SecurityElement.Escape(vat.Number)}</vatNumber>\n    </checkVat>\n  </soap:Body>\n</soap:Envelope>";
        var requestHash=Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(soap)));
        int? statusCode=null;DateTimeOffset? serverDate=null;string responseXml="";
        // The 18-second token covers both sending and reading the body, since headers are returned
        // before the content is read.
        try{using var timeout=new CancellationTokenSource(TimeSpan.FromSeconds(18));using var request=new HttpRequestMessage(HttpMethod.Post,Endpoint){Content=new StringContent(soap,System.Text.Encoding.UTF8,"text/xml")};request.Headers.Add("SOAPAction","\"\"");using var res=await (transport??Client).SendAsync(request,HttpCompletionOption.ResponseHeadersRead,timeout.Token);statusCode=(int)res.StatusCode;serverDate=res.Headers.Date?.ToUniversalTime();responseXml=await res.Content.ReadAsStringAsync(timeout.Token);
        // A SOAP fault is checked before the HTTP status because the service reports faults with
        // an error status, so its faultstring is the more useful detail.
        var settings=new XmlReaderSettings{DtdProcessing=DtdProcessing.Prohibit,XmlResolver=null,MaxCharactersInDocument=1_000_000};using var textReader=new StringReader(responseXml);using var reader=XmlReader.Create(textReader,settings);var doc=XDocument.Load(reader);var fault=doc.Descendants().FirstOrDefault(e=>e.Name.LocalName=="faultstring");if(!string.IsNullOrWhiteSpace(fault?.Value))return Result(ViesStatus.Unavailable,"","","",fault.Value.Trim());
        if(!res.IsSuccessStatusCode)return Result(ViesStatus.Unavailable,"","","",$"HTTP {statusCode}: risposta VIES non riuscita.");
        var body=doc.Descendants().FirstOrDefault(e=>e.Name.LocalName=="checkVatResponse");if(body==null)return Result(ViesStatus.Unavailable,"","","","Risposta VIES non riconosciuta.");
        // A missing or unparsable valid element counts as Unavailable, never as Invalid.
        if(!bool.TryParse((string?)body.Elements().FirstOrDefault(e=>e.Name.LocalName=="valid")??"",out var valid))return Result(ViesStatus.Unavailable,"","","","Esito VIES non riconosciuto.");
        return Result(valid?ViesStatus.Valid:ViesStatus.Invalid,Value("requestDate"),Value("name"),Value("address"));
        string Value(string key)=>(string?)body.Elements().FirstOrDefault(e=>e.Name.LocalName==key)??"";
        }
        catch(Exception ex) when(ex is HttpRequestException or OperationCanceledException or IOException or XmlException or InvalidOperationException){return Result(ViesStatus.Unavailable,"","","",ex.Message);}
        // Every outcome, including failures, carries evidence; the response hash stays empty when
        // no reply text was read.
        ViesResult Result(ViesStatus status,string requestDate,string name,string address,string detail="")
        {var responseHash=responseXml.Length==0?"":Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(responseXml)));return new ViesResult(status,checkedAt,requestDate,name,address,detail){Evidence=new ViesExchangeEvidence(localRequestId,Endpoint,"POST","checkVat",checkedAt,DateTimeOffset.UtcNow,statusCode,serverDate,requestHash,responseHash,responseXml)};}
    }
    public static void Log(Invoice invoice,VatCheck vat,ViesResult result,string? path=null)=>ViesLogStore.Append(ViesLogStore.CreateEntry(invoice,vat,result),path);
}
