/*
 * Lists the kinds of breaking API change a catalogue record can carry. Each kind is stored in one
 * byte, and protobuf-net serializes it as its numeric value.
 */
using ProtoBuf;

[ProtoContract]
enum BreakingChangeKind : byte
{
    [ProtoEnum] Moved = 1,
    [ProtoEnum] Removed = 2,
    /// <summary>
    /// Stored data holds these numbers, so renumbering a member would make earlier data read back
    /// as a different kind.
    /// </summary>
    [ProtoEnum] ChangedBaseClass = 0x10,
    [ProtoEnum] MadeAbstractOrSealedWithAccessibleConstructors = 0x11,
    [ProtoEnum] AddMemberToInterface = 0x12,
    [ProtoEnum] NewAbstractMembersWithAccessibleConstructors = 0x13,
    [ProtoEnum] ChangeInMethodAbstractness = 0x14,
    [ProtoEnum] ChangeInMethodVirtualness = 0x15,
    [ProtoEnum] ChangeInMethodStaticness = 0x16,
    [ProtoEnum] AddedFieldToEmptyStruct = 0x17,
    [ProtoEnum] ChangeInFieldStaticness = 0x18,
    [ProtoEnum] ChangeInFieldType = 0x19,
    [ProtoEnum] GenericConstraintsChanged = 0x20,
    [ProtoEnum] BrokenForwarderChain = 0x80,
    [ProtoEnum] RemovedInterfaceImpl = 0x81
}
