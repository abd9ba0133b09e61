namespace BralaVel.secure.bralavel.com.v2
{

    using System;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class JobinstancePublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private JobcardPublicInfo jobcardField;
        
        private System.DateTime localStartField;
        
        private System.DateTime localFinishField;
        
        private System.DateTime utcStartField;
        
        private System.DateTime utcFinishField;
        
        private System.Guid ownerIdField;
        
        private System.Nullable<System.DateTime> lastModifiedUtcField;
        
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public RecordStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public JobcardPublicInfo Jobcard {
            get {
                return this.jobcardField;
            }
            set {
                this.jobcardField = value;
            }
        }
        
        public System.DateTime LocalStart {
            get {
                return this.localStartField;
            }
            set {
                this.localStartField = value;
            }
        }
        
        public System.DateTime LocalFinish {
            get {
                return this.localFinishField;
            }
            set {
                this.localFinishField = value;
            }
        }
        
        public System.DateTime UtcStart {
            get {
                return this.utcStartField;
            }
            set {
                this.utcStartField = value;
            }
        }
        
        public System.DateTime UtcFinish {
            get {
                return this.utcFinishField;
            }
            set {
                this.utcFinishField = value;
            }
        }
        
        public System.Guid OwnerId {
            get {
                return this.ownerIdField;
            }
            set {
                this.ownerIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> LastModifiedUtc {
            get {
                return this.lastModifiedUtcField;
            }
            set {
                this.lastModifiedUtcField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ActivityPublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private string nameField;
        
        private string codeField;
        
        private bool collectUnitsField;
        
        private System.Guid jobCardIdField;
        
        private System.Nullable<System.DateTime> lastModifiedUtcField;
        
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public RecordStatus Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        public bool CollectUnits {
            get {
                return this.collectUnitsField;
            }
            set {
                this.collectUnitsField = value;
            }
        }
        
        public System.Guid JobCardId {
            get {
                return this.jobCardIdField;
            }
            set {
                this.jobCardIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> LastModifiedUtc {
            get {
                return this.lastModifiedUtcField;
            }
            set {
                this.lastModifiedUtcField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ClientConnectionContext {
        
        private ClientContextTypes clientTypeField;
        
        private System.Guid clientIdField;
        
        private string clientEmailField;
        
        private string clientPasswordField;
        
        private string clientDeviceOSField;
        
        private string clientDeviceMakerField;
        
        private string clientDeviceModelField;
        
        private string clientDeviceLabelField;
        
        private string clientDeviceConnectionRequestKeyField;
        
        public ClientContextTypes ClientType {
            get {
                return this.clientTypeField;
            }
            set {
                this.clientTypeField = value;
            }
        }
        
        public System.Guid ClientId {
            get {
                return this.clientIdField;
            }
            set {
                this.clientIdField = value;
            }
        }
        
        public string ClientEmail {
            get {
                return this.clientEmailField;
            }
            set {
                this.clientEmailField = value;
            }
        }
        
        public string ClientPassword {
            get {
                return this.clientPasswordField;
            }
            set {
                this.clientPasswordField = value;
            }
        }

        public string ClientDeviceOS {
            get {
                return this.clientDeviceOSField;
            }
            set {
                this.clientDeviceOSField = value;
            }
        }
        
        public string ClientDeviceMaker {
            get {
                return this.clientDeviceMakerField;
            }
            set {
                this.clientDeviceMakerField = value;
            }
        }
        
        public string ClientDeviceModel {
            get {
                return this.clientDeviceModelField;
            }
            set {
                this.clientDeviceModelField = value;
            }
        }
        
        public string ClientDeviceLabel {
            get {
                return this.clientDeviceLabelField;
            }
            set {
                this.clientDeviceLabelField = value;
            }
        }
        
        public string ClientDeviceConnectionRequestKey {
            get {
                return this.clientDeviceConnectionRequestKeyField;
            }
            set {
                this.clientDeviceConnectionRequestKeyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public class AuthenticationHeader : System.Web.Services.Protocols.SoapHeader {
        
        private System.Guid authKeyField;
        
        private System.Guid apiKeyField;
        
        private string deviceNameField;
        
        private string deviceOsField;
        
        private string deviceOsVersionField;
        
        private string deviceAppPackageNameField;
        
        private string deviceAppNameField;
        
        private string deviceAppKeyField;

        private string deviceAppVersionField;
        
        private string deviceSerialNumberField;
        
        private BatteryPublicInfo deviceBatteryInfoField;
        
        private string[] extraInfoField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public System.Guid AuthKey {
            get {
                return this.authKeyField;
            }
            set {
                this.authKeyField = value;
            }
        }
        
        public System.Guid ApiKey {
            get {
                return this.apiKeyField;
            }
            set {
                this.apiKeyField = value;
            }
        }
        
        public string DeviceName {
            get {
                return this.deviceNameField;
            }
            set {
                this.deviceNameField = value;
            }
        }
        
        public string DeviceOs {
            get {
                return this.deviceOsField;
            }
            set {
                this.deviceOsField = value;
            }
        }
        
        public string DeviceOsVersion {
            get {
                return this.deviceOsVersionField;
            }
            set {
                this.deviceOsVersionField = value;
            }
        }
        
        public string DeviceAppPackageName {
            get {
                return this.deviceAppPackageNameField;
            }
            set {
                this.deviceAppPackageNameField = value;
            }
        }
        
        public string DeviceAppName {
            get {
                return this.deviceAppNameField;
            }
            set {
                this.deviceAppNameField = value;
            }
        }
        
        public string DeviceAppKey {
            get {
                return this.deviceAppKeyField;
            }
            set {
                this.deviceAppKeyField = value;
            }
        }
        
        public string DeviceAppVersion {
            get {
                return this.deviceAppVersionField;
            }
            set {
                this.deviceAppVersionField = value;
            }
        }
        
        public string DeviceSerialNumber {
            get {
                return this.deviceSerialNumberField;
            }
            set {
                this.deviceSerialNumberField = value;
            }
        }
        
        public BatteryPublicInfo DeviceBatteryInfo {
            get {
                return this.deviceBatteryInfoField;
            }
            set {
                this.deviceBatteryInfoField = value;
            }
        }
        
        public string[] ExtraInfo {
            get {
                return this.extraInfoField;
            }
            set {
                this.extraInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }

}
