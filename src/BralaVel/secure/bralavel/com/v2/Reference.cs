/*
 * Declares two enums serialized by XmlSerializer under one fixed XML namespace: one names the
 * kinds of public record, the other names record statuses.
 */
namespace BralaVel.secure.bralavel.com.v2
{


    /// <summary>
    /// Member names are the serialized text values, so renaming or respelling one changes the XML
    /// written and read.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum PublicInfoTypes {

        USER,

        CLOCKENTRY,

        EMPLOYEE,

        HASHTAG,

        JOBCARD,

        JOBINSTANCE,

        ACTIVITY,

        HASHTAG_HIT,

        DEVICE,
    }

    /// <summary>
    /// The same applies here: each status name must match the text exchanged exactly.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9037.0")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum RecordStatus {

        available,

        unavailable,

        pending,

        cancelled,

        suspended,

        archived,

        deleted,

        superceded,
    }
}
