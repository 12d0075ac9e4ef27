/*
 * Holds one bool flag per item field, stored with protobuf-net under tags 1 to 37. Every flag
 * starts true except BufferQueueSize, which starts false, and each DefaultValue attribute equals
 * its initialiser, so a fresh instance serialises to an empty message. DisableAll and EnableAll
 * set all 37 flags at once. After EnableAll the object no longer matches a fresh instance, because
 * BufferQueueSize is then true.
 */
using ProtoBuf;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// Only members marked ProtoMember are serialised. Stored data identifies fields by tag number,
    /// not property name, so a property can be renamed, but its number must stay the same and must
    /// not be given to another member.
    /// </summary>
    [ProtoContract()]
    public class ItemInformationStatus
    {
        /// <summary>
        /// protobuf-net does not write a member whose value equals its DefaultValue. On read, a
        /// missing member keeps the initialiser value, not the DefaultValue, so the two must
        /// match. Changing the initialiser changes how existing stored data decodes.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(1)]
        public bool SourceValue { get; set; } = true;

        /// <summary>
        /// Like tag 1, every later member pairs its initialiser with an equal DefaultValue, so an
        /// untouched flag adds nothing to the serialised output.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(2)]
        public bool DestinationValue { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(3)]
        public bool BridgeState { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(4)]
        public bool BridgeStatus { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(5)]
        public bool CalculationValue { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(6)]
        public bool CalculationDataType { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(7)]
        public bool CalculationTimeStamp { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(8)]
        public bool CalculationQuality { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(9)]
        public bool SourceName { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(10)]
        public bool SourceItemID { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(11)]
        public bool SourceAlias { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(12)]
        public bool SourceComputer { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(13)]
        public bool SourceServer { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(14)]
        public bool SourceServerProgID { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(15)]
        public bool SourceServerAlias { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(16)]
        public bool SourceQuality { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(17)]
        public bool SourceTimeStamp { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(18)]
        public bool SourceDatatype { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(19)]
        public bool DestinationName { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(20)]
        public bool DestinationItemID { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(21)]
        public bool DestinationAlias { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(22)]
        public bool DestinationComputer { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(23)]
        public bool DestinationServer { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(24)]
        public bool DestinationServerAlias { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(25)]
        public bool DestinationServerProgID { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(26)]
        public bool DestinationQuality { get; set; } = true;


        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(27)]
        public bool DestinationTimeStamp { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(28)]
        public bool DestinationDatatype { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(29)]
        public bool UpdateRate { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(30)]
        public bool Enabled { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(31)]
        public bool Paused { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(32)]
        public bool MarkForDeletion { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(33)]
        public bool Trigger { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(34)]
        public bool Expression { get; set; } = true;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(35)]
        public bool ItemType { get; set; } = true;


        /// <summary>
        /// This is the only flag that starts false. Data lacking field 36 decodes as false, and the
        /// field is written only when the flag is true.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [ProtoMember(36)]
        public bool BufferQueueSize { get; set; } = false;

        [System.ComponentModel.DefaultValue(true)]
        [ProtoMember(37)]
        public bool Direction { get; set; } = true;


        /// <summary>
        /// protobuf-net builds instances through this parameterless constructor when deserialising,
        /// so the initialisers run first and supply the value of every field absent from the data.
        /// </summary>
        public ItemInformationStatus()
        {
        }

        /// <summary>
        /// Sets all 37 flags to false. When serialised afterwards, 36 fields differ from their
        /// defaults and are written, while BufferQueueSize stays at its default and is left out.
        /// </summary>
        public void DisableAll()
        {
            SourceValue = false;
            DestinationValue = false;
            BridgeState = false;
            BridgeStatus = false;
            CalculationValue = false;
            CalculationDataType = false;
            CalculationTimeStamp = false;
            CalculationQuality = false;
            SourceName = false;
            SourceItemID = false;
            SourceAlias = false;
            SourceComputer = false;
            SourceServer = false;
            SourceServerProgID = false;
            SourceServerAlias = false;
            SourceQuality = false;
            SourceTimeStamp = false;
            SourceDatatype = false;
            DestinationName = false;
            DestinationItemID = false;
            DestinationAlias = false;
            DestinationComputer = false;
            DestinationServer = false;
            DestinationServerAlias = false;
            DestinationServerProgID = false;
            DestinationQuality = false;
            DestinationTimeStamp = false;
            DestinationDatatype = false;
            UpdateRate = false;
            Enabled = false;
            Paused = false;
            MarkForDeletion = false;
            Trigger = false;
            Expression = false;
            ItemType = false;
            // Already false on a fresh instance, so this assignment only changes anything after
            // EnableAll or after reading data in which field 36 was true.
            BufferQueueSize = false;
            Direction = false;
        }

        /// <summary>
        /// Sets all 37 flags to true, which differs from a new instance: BufferQueueSize becomes
        /// true, so field 36 is the one field written when the object is serialised.
        /// </summary>
        public void EnableAll()
        {
            SourceValue = true;
            DestinationValue = true;
            BridgeState = true;
            BridgeStatus = true;
            CalculationValue = true;
            CalculationDataType = true;
            CalculationTimeStamp = true;
            CalculationQuality = true;
            SourceName = true;
            SourceItemID = true;
            SourceAlias = true;
            SourceComputer = true;
            SourceServer = true;
            SourceServerProgID = true;
            SourceServerAlias = true;
            SourceQuality = true;
            SourceTimeStamp = true;
            SourceDatatype = true;
            DestinationName = true;
            DestinationItemID = true;
            DestinationAlias = true;
            DestinationComputer = true;
            DestinationServer = true;
            DestinationServerAlias = true;
            DestinationServerProgID = true;
            DestinationQuality = true;
            DestinationTimeStamp = true;
            DestinationDatatype = true;
            UpdateRate = true;
            Enabled = true;
            Paused = true;
            MarkForDeletion = true;
            Trigger = true;
            Expression = true;
            ItemType = true;
            BufferQueueSize = true;
            Direction = true;
        }
    }
}
