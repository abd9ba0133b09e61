namespace BralaVel.secure.bralavel.com.v2 {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class UserPublicInfo {
        
        private System.Guid idField;
        
        private System.Guid accountIdField;
        
        private RoleType roleField;
        
        private string timeZoneIdField;
        
        private UserAppPreferencesPublicInfo appPrefsField;
        
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public System.Guid AccountId {
            get {
                return this.accountIdField;
            }
            set {
                this.accountIdField = value;
            }
        }
        
        public RoleType Role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        public string TimeZoneId {
            get {
                return this.timeZoneIdField;
            }
            set {
                this.timeZoneIdField = value;
            }
        }
        
        public UserAppPreferencesPublicInfo AppPrefs {
            get {
                return this.appPrefsField;
            }
            set {
                this.appPrefsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class DevicePublicInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class HashtagPublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private string tagField;
        
        private string qrlField;
        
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
        
        public string Tag {
            get {
                return this.tagField;
            }
            set {
                this.tagField = value;
            }
        }
        
        public string Qrl {
            get {
                return this.qrlField;
            }
            set {
                this.qrlField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class BatteryPublicInfo {
        
        private short chargePercentField;
        
        private BatteryStatusFlags statusField;
        
        private BatteryPluggedFlags pluggedField;
        
        public short ChargePercent {
            get {
                return this.chargePercentField;
            }
            set {
                this.chargePercentField = value;
            }
        }
        
        public BatteryStatusFlags Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public BatteryPluggedFlags Plugged {
            get {
                return this.pluggedField;
            }
            set {
                this.pluggedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class InterfacePreferences {
        
        private FeaturePermission[] featurePermissionsField;
        
        public FeaturePermission[] FeaturePermissions {
            get {
                return this.featurePermissionsField;
            }
            set {
                this.featurePermissionsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ApiDefaults {
        
        private int maxInsertLengthPerTypeField;
        
        private int maxResultLengthPerTypeField;
        
        private int maxInsertsPer24HrsPerDeviceClientIdField;
        
        private int maxResultsPer24HrsPerDeviceClientIdField;
        
        public int MaxInsertLengthPerType {
            get {
                return this.maxInsertLengthPerTypeField;
            }
            set {
                this.maxInsertLengthPerTypeField = value;
            }
        }
        
        public int MaxResultLengthPerType {
            get {
                return this.maxResultLengthPerTypeField;
            }
            set {
                this.maxResultLengthPerTypeField = value;
            }
        }
        
        public int MaxInsertsPer24HrsPerDeviceClientId {
            get {
                return this.maxInsertsPer24HrsPerDeviceClientIdField;
            }
            set {
                this.maxInsertsPer24HrsPerDeviceClientIdField = value;
            }
        }
        
        public int MaxResultsPer24HrsPerDeviceClientId {
            get {
                return this.maxResultsPer24HrsPerDeviceClientIdField;
            }
            set {
                this.maxResultsPer24HrsPerDeviceClientIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Prop {
        
        private string nameField;
        
        private string valueField;
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PublicInfoFilter {
        
        private PublicInfoTypes requestTypeField;
        
        private System.DateTime sinceUtcField;
        
        private bool allowDeletedField;
        
        private bool allowArchivedField;
        
        public PublicInfoTypes RequestType {
            get {
                return this.requestTypeField;
            }
            set {
                this.requestTypeField = value;
            }
        }
        
        public System.DateTime SinceUtc {
            get {
                return this.sinceUtcField;
            }
            set {
                this.sinceUtcField = value;
            }
        }
        
        public bool AllowDeleted {
            get {
                return this.allowDeletedField;
            }
            set {
                this.allowDeletedField = value;
            }
        }
        
        public bool AllowArchived {
            get {
                return this.allowArchivedField;
            }
            set {
                this.allowArchivedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public class ResponseHeader : System.Web.Services.Protocols.SoapHeader {
        
        private bool didSucceedField;
        
        private string responseMessageField;
        
        private bool isCompleteResultSetField;
        
        private System.DateTime mostRecentResultModifiedUtcField;
        
        private System.DateTime serverUtcField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public bool DidSucceed {
            get {
                return this.didSucceedField;
            }
            set {
                this.didSucceedField = value;
            }
        }
        
        public string ResponseMessage {
            get {
                return this.responseMessageField;
            }
            set {
                this.responseMessageField = value;
            }
        }
        
        public bool IsCompleteResultSet {
            get {
                return this.isCompleteResultSetField;
            }
            set {
                this.isCompleteResultSetField = value;
            }
        }
        
        public System.DateTime MostRecentResultModifiedUtc {
            get {
                return this.mostRecentResultModifiedUtcField;
            }
            set {
                this.mostRecentResultModifiedUtcField = value;
            }
        }
        
        public System.DateTime ServerUtc {
            get {
                return this.serverUtcField;
            }
            set {
                this.serverUtcField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public class ResponseHeaderForInserts : System.Web.Services.Protocols.SoapHeader {
        
        private bool didSucceedField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public bool DidSucceed {
            get {
                return this.didSucceedField;
            }
            set {
                this.didSucceedField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public class FilterHeader : System.Web.Services.Protocols.SoapHeader {
        
        private bool allowDeletedField;
        
        private System.DateTime sinceUtcField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public bool AllowDeleted {
            get {
                return this.allowDeletedField;
            }
            set {
                this.allowDeletedField = value;
            }
        }
        
        public System.DateTime SinceUtc {
            get {
                return this.sinceUtcField;
            }
            set {
                this.sinceUtcField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://tempuri.org/", IsNullable=false)]
    public class OptionsHeaderForInserts : System.Web.Services.Protocols.SoapHeader {
        
        private bool allowUpdateExistingRecordOnInsertField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        public bool AllowUpdateExistingRecordOnInsert {
            get {
                return this.allowUpdateExistingRecordOnInsertField;
            }
            set {
                this.allowUpdateExistingRecordOnInsertField = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum RoleType {
        
        AccountAdmin,
        
        AccountUser,
        
        TeamLeader,
        
        Demo,
        
        Contractor,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ClockingAction {
        
        ClockedIn,
        
        ClockedOut,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum JobCardType {
        
        StaticContext,
        
        DynamicContext,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ClientContextTypes {
        
        User,
        
        TimeTablet,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum DaysOfWeek {
        
        Daily,
        
        Sunday,
        
        Monday,
        
        Tuesday,
        
        Wednesday,
        
        Thursday,
        
        Friday,
        
        Saturday,
        
        Weekdays,
        
        Weekends,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum FeatureFlag {
        
        AddRecords,
        
        Contactless,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum PermissionFlag {
        
        NoAccess,
        
        FullAccess,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum PreferenceFlag {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum JobPolicyFlags {
        
        AllowJobAllocationWithOptionForNone,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum BatteryStatusFlags {
        
        Unknown,
        
        Charging,
        
        Discharging,
        
        NotCharging,
        
        Full,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum BatteryPluggedFlags {
        
        NotPlugged,
        
        AC,
        
        USB,
        
        Wireless,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ExceptionLocation {
        
        MobileDevice,
    }
}
