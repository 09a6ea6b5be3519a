/*
 * Protobuf contract of a nullable kind and three strings; the field numbers 1, 2, 3 and 16, not
 * the property names, fix the wire format.
 */
using ProtoBuf;

[ProtoContract]
class BreakingChange
{
    [ProtoMember(1)]
    public BreakingChangeKind? Kind
    {
        get;
        set;
    }
    [ProtoMember(2)]
    public string OriginatingAssembly
    {
        get;
        set;
    }
    [ProtoMember(3)]
    public string DocId
    {
        get;
        set;
    }
    [ProtoMember(16)]
    public string Annotations
    {
        get;
        set;
    }
}
