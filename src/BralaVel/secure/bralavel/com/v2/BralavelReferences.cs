namespace BralaVel.secure.bralavel.com.v2 {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class HashtagHitPublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private HashtagPublicInfo tagField;
        
        private System.DateTime localTimeField;
        
        private System.DateTime utcTimeField;
        
        private decimal longitudeField;
        
        private decimal latitudeField;
        
        private int gpsAccuracyField;
        
        private System.Guid ownerIdField;
        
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
        
        public HashtagPublicInfo Tag {
            get {
                return this.tagField;
            }
            set {
                this.tagField = value;
            }
        }
        
        public System.DateTime LocalTime {
            get {
                return this.localTimeField;
            }
            set {
                this.localTimeField = value;
            }
        }
        
        public System.DateTime UtcTime {
            get {
                return this.utcTimeField;
            }
            set {
                this.utcTimeField = value;
            }
        }
        
        public decimal Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
            }
        }
        
        public decimal Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
            }
        }
        
        public int GpsAccuracy {
            get {
                return this.gpsAccuracyField;
            }
            set {
                this.gpsAccuracyField = value;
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class DeviceBroadcastMessagePublicInfo {
        
        private System.Guid idField;
        
        private System.DateTime localTimeField;
        
        private System.DateTime utcTimeField;
        
        private System.Guid ownerIdField;
        
        private string messageField;
        
        public System.Guid Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public System.DateTime LocalTime {
            get {
                return this.localTimeField;
            }
            set {
                this.localTimeField = value;
            }
        }
        
        public System.DateTime UtcTime {
            get {
                return this.utcTimeField;
            }
            set {
                this.utcTimeField = value;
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
        
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class UserAppPreferencesPublicInfo {
        
        private bool canAddTasksField;
        
        private System.Nullable<bool> getGpsField;
        
        private System.Nullable<int> getHashtagField;
        
        private System.Nullable<bool> canClockAllOutField;
        
        private System.Nullable<bool> canSeeAllActivePersonsField;
        
        private System.Nullable<bool> canSeeAllOpenProjectsField;
        
        private System.Nullable<bool> canSeeAllActiveActivitiesField;
        
        private InterfacePreferences interfaceOptionsField;
        
        public bool CanAddTasks {
            get {
                return this.canAddTasksField;
            }
            set {
                this.canAddTasksField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> GetGps {
            get {
                return this.getGpsField;
            }
            set {
                this.getGpsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> GetHashtag {
            get {
                return this.getHashtagField;
            }
            set {
                this.getHashtagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanClockAllOut {
            get {
                return this.canClockAllOutField;
            }
            set {
                this.canClockAllOutField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanSeeAllActivePersons {
            get {
                return this.canSeeAllActivePersonsField;
            }
            set {
                this.canSeeAllActivePersonsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanSeeAllOpenProjects {
            get {
                return this.canSeeAllOpenProjectsField;
            }
            set {
                this.canSeeAllOpenProjectsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanSeeAllActiveActivities {
            get {
                return this.canSeeAllActiveActivitiesField;
            }
            set {
                this.canSeeAllActiveActivitiesField = value;
            }
        }
        
        public InterfacePreferences InterfaceOptions {
            get {
                return this.interfaceOptionsField;
            }
            set {
                this.interfaceOptionsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class FeaturePermission {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private FeatureFlag featureField;
        
        private PermissionFlag permissionField;
        
        private DaysOfWeek dayOfWeekField;
        
        private System.Nullable<System.DateTime> specificDateField;
        
        private short minutesFromMidnightField;
        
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
        
        public FeatureFlag Feature {
            get {
                return this.featureField;
            }
            set {
                this.featureField = value;
            }
        }
        
        public PermissionFlag Permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField = value;
            }
        }
        
        public DaysOfWeek DayOfWeek {
            get {
                return this.dayOfWeekField;
            }
            set {
                this.dayOfWeekField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> SpecificDate {
            get {
                return this.specificDateField;
            }
            set {
                this.specificDateField = value;
            }
        }
        
        public short MinutesFromMidnight {
            get {
                return this.minutesFromMidnightField;
            }
            set {
                this.minutesFromMidnightField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class HardwarePreference {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private PreferenceFlag preferenceField;
        
        private string preferenceValueField;
        
        private DaysOfWeek dayOfWeekField;
        
        private System.DateTime specificDateField;
        
        private short minutesFromMidnightField;
        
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
        
        public PreferenceFlag Preference {
            get {
                return this.preferenceField;
            }
            set {
                this.preferenceField = value;
            }
        }
        
        public string PreferenceValue {
            get {
                return this.preferenceValueField;
            }
            set {
                this.preferenceValueField = value;
            }
        }
        
        public DaysOfWeek DayOfWeek {
            get {
                return this.dayOfWeekField;
            }
            set {
                this.dayOfWeekField = value;
            }
        }
        
        public System.DateTime SpecificDate {
            get {
                return this.specificDateField;
            }
            set {
                this.specificDateField = value;
            }
        }
        
        public short MinutesFromMidnight {
            get {
                return this.minutesFromMidnightField;
            }
            set {
                this.minutesFromMidnightField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class PublicInfoGroup {
        
        private UserPublicInfo userField;
        
        private ResponseHeader userResponseHeaderField;
        
        private DevicePublicInfo deviceField;
        
        private ResponseHeader deviceResponseHeaderField;
        
        private ClockentryPublicInfo[] clockentriesField;
        
        private ResponseHeader clockentriesesponseHeaderField;
        
        private EmployeePublicInfo[] employeesField;
        
        private ResponseHeader employeesResponseHeaderField;
        
        private HashtagPublicInfo[] hashtagsField;
        
        private ResponseHeader hashtagsResponseHeaderField;
        
        private JobcardPublicInfo[] jobcardsField;
        
        private ResponseHeader jobcardsResponseHeaderField;
        
        private JobinstancePublicInfo[] jobinstancesField;
        
        private ResponseHeader jobinstancesResponseHeaderField;
        
        private ActivityPublicInfo[] activitiesField;
        
        private ResponseHeader activitiesResponseHeaderField;
        
        public UserPublicInfo User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        public ResponseHeader UserResponseHeader {
            get {
                return this.userResponseHeaderField;
            }
            set {
                this.userResponseHeaderField = value;
            }
        }
        
        public DevicePublicInfo Device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
        
        public ResponseHeader DeviceResponseHeader {
            get {
                return this.deviceResponseHeaderField;
            }
            set {
                this.deviceResponseHeaderField = value;
            }
        }
        
        public ClockentryPublicInfo[] Clockentries {
            get {
                return this.clockentriesField;
            }
            set {
                this.clockentriesField = value;
            }
        }
        
        public ResponseHeader ClockentriesesponseHeader {
            get {
                return this.clockentriesesponseHeaderField;
            }
            set {
                this.clockentriesesponseHeaderField = value;
            }
        }
        
        public EmployeePublicInfo[] Employees {
            get {
                return this.employeesField;
            }
            set {
                this.employeesField = value;
            }
        }
        
        public ResponseHeader EmployeesResponseHeader {
            get {
                return this.employeesResponseHeaderField;
            }
            set {
                this.employeesResponseHeaderField = value;
            }
        }
        
        public HashtagPublicInfo[] Hashtags {
            get {
                return this.hashtagsField;
            }
            set {
                this.hashtagsField = value;
            }
        }
        
        public ResponseHeader HashtagsResponseHeader {
            get {
                return this.hashtagsResponseHeaderField;
            }
            set {
                this.hashtagsResponseHeaderField = value;
            }
        }
        
        public JobcardPublicInfo[] Jobcards {
            get {
                return this.jobcardsField;
            }
            set {
                this.jobcardsField = value;
            }
        }
        
        public ResponseHeader JobcardsResponseHeader {
            get {
                return this.jobcardsResponseHeaderField;
            }
            set {
                this.jobcardsResponseHeaderField = value;
            }
        }
        
        public JobinstancePublicInfo[] Jobinstances {
            get {
                return this.jobinstancesField;
            }
            set {
                this.jobinstancesField = value;
            }
        }
        
        public ResponseHeader JobinstancesResponseHeader {
            get {
                return this.jobinstancesResponseHeaderField;
            }
            set {
                this.jobinstancesResponseHeaderField = value;
            }
        }
        
        public ActivityPublicInfo[] Activities {
            get {
                return this.activitiesField;
            }
            set {
                this.activitiesField = value;
            }
        }
        
        public ResponseHeader ActivitiesResponseHeader {
            get {
                return this.activitiesResponseHeaderField;
            }
            set {
                this.activitiesResponseHeaderField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class DeviceAppPreferencesPublicInfo {
        
        private System.Nullable<bool> getGpsField;
        
        private System.Nullable<JobPolicyFlags> jobsPolicyField;
        
        private System.Nullable<bool> activityCodesPolicyField;
        
        private string deviceLabelField;
        
        private int syncIntervalOnPeakMillisecondsField;
        
        private int syncIntervalOffPeakMillisecondsField;
        
        private System.Nullable<bool> canSeeAllOpenProjectsField;
        
        private System.Nullable<bool> canSeeAllActiveActivitiesField;
        
        private InterfacePreferences interfaceOptionsField;
        
        private System.Nullable<System.DateTime> dayResetTimeField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> GetGps {
            get {
                return this.getGpsField;
            }
            set {
                this.getGpsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<JobPolicyFlags> JobsPolicy {
            get {
                return this.jobsPolicyField;
            }
            set {
                this.jobsPolicyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> ActivityCodesPolicy {
            get {
                return this.activityCodesPolicyField;
            }
            set {
                this.activityCodesPolicyField = value;
            }
        }
        
        public string DeviceLabel {
            get {
                return this.deviceLabelField;
            }
            set {
                this.deviceLabelField = value;
            }
        }
        
        public int SyncIntervalOnPeakMilliseconds {
            get {
                return this.syncIntervalOnPeakMillisecondsField;
            }
            set {
                this.syncIntervalOnPeakMillisecondsField = value;
            }
        }
        
        public int SyncIntervalOffPeakMilliseconds {
            get {
                return this.syncIntervalOffPeakMillisecondsField;
            }
            set {
                this.syncIntervalOffPeakMillisecondsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanSeeAllOpenProjects {
            get {
                return this.canSeeAllOpenProjectsField;
            }
            set {
                this.canSeeAllOpenProjectsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<bool> CanSeeAllActiveActivities {
            get {
                return this.canSeeAllActiveActivitiesField;
            }
            set {
                this.canSeeAllActiveActivitiesField = value;
            }
        }
        
        public InterfacePreferences InterfaceOptions {
            get {
                return this.interfaceOptionsField;
            }
            set {
                this.interfaceOptionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> DayResetTime {
            get {
                return this.dayResetTimeField;
            }
            set {
                this.dayResetTimeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ClockentryPublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private ClockingAction actionField;
        
        private System.DateTime localTimeField;
        
        private System.DateTime utcTimeField;
        
        private System.Guid ownerIdField;
        
        private System.Guid personIdField;
        
        private System.Guid jobIdField;
        
        private System.Guid activityIdField;
        
        private decimal longitudeField;
        
        private decimal latitudeField;
        
        private int gpsAccuracyField;
        
        private decimal unitsField;
        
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
        
        public ClockingAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        public System.DateTime LocalTime {
            get {
                return this.localTimeField;
            }
            set {
                this.localTimeField = value;
            }
        }
        
        public System.DateTime UtcTime {
            get {
                return this.utcTimeField;
            }
            set {
                this.utcTimeField = value;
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
        
        public System.Guid PersonId {
            get {
                return this.personIdField;
            }
            set {
                this.personIdField = value;
            }
        }
        
        public System.Guid JobId {
            get {
                return this.jobIdField;
            }
            set {
                this.jobIdField = value;
            }
        }
        
        public System.Guid ActivityId {
            get {
                return this.activityIdField;
            }
            set {
                this.activityIdField = value;
            }
        }
        
        public decimal Longitude {
            get {
                return this.longitudeField;
            }
            set {
                this.longitudeField = value;
            }
        }
        
        public decimal Latitude {
            get {
                return this.latitudeField;
            }
            set {
                this.latitudeField = value;
            }
        }
        
        public int GpsAccuracy {
            get {
                return this.gpsAccuracyField;
            }
            set {
                this.gpsAccuracyField = value;
            }
        }
        
        public decimal Units {
            get {
                return this.unitsField;
            }
            set {
                this.unitsField = value;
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
    public class EmployeePublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private string payrollIdField;
        
        private string fNameField;
        
        private string lNameField;
        
        private bool getGpsField;
        
        private string qrlField;
        
        private string departmentField;
        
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
        
        public string PayrollId {
            get {
                return this.payrollIdField;
            }
            set {
                this.payrollIdField = value;
            }
        }
        
        public string FName {
            get {
                return this.fNameField;
            }
            set {
                this.fNameField = value;
            }
        }
        
        public string LName {
            get {
                return this.lNameField;
            }
            set {
                this.lNameField = value;
            }
        }
        
        public bool GetGps {
            get {
                return this.getGpsField;
            }
            set {
                this.getGpsField = value;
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
        
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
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
    public class JobcardPublicInfo {
        
        private System.Guid idField;
        
        private RecordStatus statusField;
        
        private JobCardType jobJobCardTypeField;
        
        private string uniqueJobIDField;
        
        private string nameField;
        
        private string descriptionField;
        
        private string qrlField;
        
        private bool getGpsField;
        
        private bool getActivityField;
        
        private bool getUnitsField;
        
        private JobcardPublicInfo jobcardField;
        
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
        
        public JobCardType JobJobCardType {
            get {
                return this.jobJobCardTypeField;
            }
            set {
                this.jobJobCardTypeField = value;
            }
        }
        
        public string UniqueJobID {
            get {
                return this.uniqueJobIDField;
            }
            set {
                this.uniqueJobIDField = value;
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
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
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
        
        public bool GetGps {
            get {
                return this.getGpsField;
            }
            set {
                this.getGpsField = value;
            }
        }
        
        public bool GetActivity {
            get {
                return this.getActivityField;
            }
            set {
                this.getActivityField = value;
            }
        }
        
        public bool GetUnits {
            get {
                return this.getUnitsField;
            }
            set {
                this.getUnitsField = value;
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
}
