/*
 * A SOAP client for the OPC XML-DA Read operation. Service.Read sends the options and requested
 * items as a document/literal wrapped request, and the XmlSerializer maps the reply onto
 * ReplyItemList, ItemValue and OPCQuality. The other types only describe that XML shape, and each
 * sits in the same OPC namespace through XmlType.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace EnergyData.WebReference
{
    /// <summary>
    /// OPC XML-DA 1.0 客户端代理，只含Read操作
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = Namespace)]
    public class Service : SoapHttpClientProtocol
    {
        public const string Namespace = "http://opcfoundation.org/webservices/XMLDA/1.0/";

        [SoapDocumentMethod(Namespace + "Read", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ReadResult")]
        public ReplyBase Read(RequestOptions Options, ReadRequestItemList ItemList, out ReplyItemList RItemList, [XmlElement("Errors")] out OPCError[] Errors)
        {
            // Invoke returns the return value first and then the out parameters in declaration
            // order, so index 0 is ReadResult, 1 the item list and 2 the errors; reordering the
            // out parameters would break these casts.
            object[] results = Invoke("Read", new object[] { Options, ItemList });
            RItemList = (ReplyItemList)results[1];
            Errors = (OPCError[])results[2];
            return (ReplyBase)results[0];
        }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class RequestOptions
    {
        [XmlAttribute]
        public bool ReturnItemTime { get; set; }

        [XmlAttribute]
        public bool ReturnItemName { get; set; }

        [XmlAttribute]
        public string LocaleID { get; set; }

        [XmlAttribute]
        public string ClientRequestHandle { get; set; }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class ReadRequestItemList
    {
        /// <summary>
        /// A named XmlElement on an array writes one Items element per entry straight inside the
        /// list, with no wrapping array element.
        /// </summary>
        [XmlElement("Items")]
        public ReadRequestItem[] Items { get; set; }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class ReadRequestItem
    {
        [XmlAttribute]
        public string ItemName { get; set; }

        [XmlAttribute]
        public string ClientItemHandle { get; set; }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class ReplyItemList
    {
        [XmlElement("Items")]
        public ItemValue[] Items { get; set; }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class ItemValue
    {
        [XmlAttribute]
        public string ClientItemHandle { get; set; }

        /// <summary>
        /// Typed as object, so the serializer picks the runtime type from the xsi:type on Value; an
        /// xsd:string value arrives as a string.
        /// </summary>
        public object Value { get; set; }

        public OPCQuality Quality { get; set; }
    }

    [XmlType(Namespace = Service.Namespace)]
    public class OPCQuality
    {
        [XmlAttribute]
        public qualityBits QualityField { get; set; }
    }

    /// <summary>
    /// The enum member names are the XML text, so only "good" and "bad" can be read, and any other
    /// QualityField word makes deserialization throw.
    /// </summary>
    [XmlType(Namespace = Service.Namespace)]
    public enum qualityBits
    {
        good,
        bad,
    }

    [XmlType(Namespace = Service.Namespace)]
    public class OPCError
    {
    }

    [XmlType(Namespace = Service.Namespace)]
    public class ReplyBase
    {
    }
}
