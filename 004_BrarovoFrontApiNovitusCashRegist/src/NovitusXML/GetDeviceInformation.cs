/*
 * Describes the packet that requests device information, a deviceinfo element with one action
 * attribute, and the reply that reads the deviceinfo element back.
 */
using System.Xml.Serialization;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.NovitusXML {
    [XmlRoot(ElementName = "packet")]
    public class GetDeviceIformationCommand {
        public GetDeviceIformationCommand() { }
        public GetDeviceIformationCommand(string action) {
            XmlDeviceInfo = new XmlDeviceInfoData(action);
        }

        [XmlElement(ElementName = "deviceinfo")]
        public XmlDeviceInfoData XmlDeviceInfo { get; set; }
    }

    /// <summary>
    /// Used only for the request; its single action attribute is the whole content of the element.
    /// </summary>
    [System.Serializable]
    public class XmlDeviceInfoData {
        public XmlDeviceInfoData() { }
        public XmlDeviceInfoData(string action) {
            XmlAction = action;
        }
        [XmlAttribute(AttributeName = "action")]
        public string XmlAction { get; set; }
    }

    [XmlRoot(ElementName = "packet")]
    public class GetDeviceIformationResult : CommandResultBase {
        /// <summary>
        /// Read into DeviceInfoData, a different type from the XmlDeviceInfoData written in the
        /// request.
        /// </summary>
        [XmlElement(ElementName = "deviceinfo")]
        public DeviceInfoData XmlDeviceInfoData { get; set; }
    }
}
