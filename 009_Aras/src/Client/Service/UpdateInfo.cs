using System;
using System.Xml.Serialization;

namespace Aras.Client.Service {

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/Notifications")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UpdateInfo {

        public string content { get; set; }

        public string signature { get; set; }
    }
}
