using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace Org.Eclipse.Tahu.Protobuf {

  #region Messages
  public sealed partial class Payload : pb::IExtendableMessage<Payload> {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static partial class Types {
      public sealed partial class PropertySetList : pb::IExtendableMessage<PropertySetList>, pb::IBufferMessage {
        /// <summary>
        /// Tag 10 is field 1 with wire type 2 (1 &lt;&lt; 3 | 2), so each PropertySet arrives as
        /// its own length-delimited record.
        /// </summary>
        private static readonly pb::FieldCodec<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySet> _repeated_propertyset_codec
            = pb::FieldCodec.ForMessage(10, global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySet.Parser);

        /// <summary>
        /// The factory builds a new instance for every parse, so parsed messages share no state.
        /// </summary>
        private static readonly pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList> _parser = new pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList>(() => new global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList());

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(PropertySetList other) {
          // A null source is treated as an empty merge rather than an error.
          if (other == null) {
            return;
          }
          // Repeated entries are appended, not replaced. Merging a list of 2 into a list of 3
          // gives 5 entries, with the source's entries after the existing ones.
          propertyset_.Add(other.propertyset_);
          pb::ExtensionSet.MergeFrom(ref _extensions, other._extensions);
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          // Merging adds to the current contents, so call this on a fresh instance to hold only
          // what the input carries.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // ReadTag returns 0 at the end of the input or of the current length limit, and that
          // ends the loop.
          while ((tag = input.ReadTag()) != 0) {
          if (tag == 10) {
            // Repeated occurrences of tag 10 keep appending, so a list split across several
            // records arrives joined.
            propertyset_.AddEntriesFrom(ref input, _repeated_propertyset_codec);
            continue;
          }
          // Tags other than 10 are offered to registered extensions first. Anything left over is
          // kept as unknown fields and written back out unchanged.
          if (pb::ExtensionSet.TryMergeFieldFrom(ref _extensions, ref input)) {
            continue;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          }
        }
        /// <summary>
        /// Get a single value extension
        /// </summary>
        public TValue GetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        /// <summary>
        /// Get a repeated value extension
        /// </summary>
        public pbc::RepeatedField<TValue> GetExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        /// <summary>
        /// Returns a mutable field containing the repeated extensions.
        /// This will automatically add the extension to the list of known extensions.
        /// </summary>
        public pbc::RepeatedField<TValue> GetOrInitializeExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          return pb::ExtensionSet.GetOrInitialize(ref _extensions, extension);
        }
        /// <summary>
        /// Set a single value extension
        /// </summary>
        public void SetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension, TValue value) {
          pb::ExtensionSet.Set(ref _extensions, extension, value);
        }
        /// <summary>
        /// Returns true if extension is set
        /// </summary>
        public bool HasExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          return pb::ExtensionSet.Has(ref _extensions, extension);
        }
        /// <summary>
        /// Clears the value of the specified extension
        /// </summary>
        public void ClearExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
        /// <summary>
        /// Clears the value of the specified extension
        /// </summary>
        public void ClearExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySetList, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
      }

      /// <summary>
      /// MetaData definitions
      /// </summary>
      public sealed class MetaData : pb::IExtendableMessage<MetaData>, pb::IBufferMessage {
        /// <summary>Field number for the "is_multi_part" field.</summary>
        public const int IsMultiPartFieldNumber = 1;
        /// <summary>
        /// Default values are what the getters return while a field is absent. They are never
        /// written to the wire.
        /// </summary>
        private static readonly bool IsMultiPartDefaultValue = false;

        private bool isMultiPart_;

        /// <summary>Field number for the "content_type" field.</summary>
        public const int ContentTypeFieldNumber = 2;
        private static readonly string ContentTypeDefaultValue = "";

        private string contentType_;

        /// <summary>Field number for the "size" field.</summary>
        public const int SizeFieldNumber = 3;
        private static readonly ulong SizeDefaultValue = 0UL;

        private ulong size_;

        /// <summary>Field number for the "seq" field.</summary>
        public const int SeqFieldNumber = 4;
        private static readonly ulong SeqDefaultValue = 0UL;

        private ulong seq_;

        /// <summary>Field number for the "file_name" field.</summary>
        public const int FileNameFieldNumber = 5;
        private static readonly string FileNameDefaultValue = "";

        private string fileName_;

        /// <summary>Field number for the "file_type" field.</summary>
        public const int FileTypeFieldNumber = 6;
        private static readonly string FileTypeDefaultValue = "";

        private string fileType_;

        /// <summary>Field number for the "md5" field.</summary>
        public const int Md5FieldNumber = 7;
        private static readonly string Md5DefaultValue = "";

        private string md5_;

        /// <summary>Field number for the "description" field.</summary>
        public const int DescriptionFieldNumber = 8;
        private static readonly string DescriptionDefaultValue = "";

        private string description_;

      /// <summary>
      /// This stays null until an extension is set or merged, which is why the writer and the size
      /// calculation check for null.
      /// </summary>
      pb::ExtensionSet<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData> _extensions;
      private pb::UnknownFieldSet _unknownFields;

        /// <summary>Container for extensions for this message.</summary>
        pb::ExtensionSet<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData> _Extensions {
          get { return _extensions; }
        }

        private static readonly pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData> _parser = new pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData>(() => new global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData());

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData> Parser { get { return _parser; } }

        /// <summary>
        /// Presence bits for the scalar fields: 1 is is_multi_part, 2 is size and 4 is seq. String
        /// fields track presence through a null backing field, so they need no bit.
        /// </summary>
        private int _hasBits0;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Index 5 is this message's position among Payload's nested types in the descriptor, so
          // it must follow the declaration order in the schema.
          get { return global::Org.Eclipse.Tahu.Protobuf.Payload.Descriptor.NestedTypes[5]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public MetaData() {
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public MetaData(MetaData other) : this() {
          // Copying the presence bits along with the values keeps every HasX result the same on
          // the copy. String references can be shared because strings are immutable.
          _hasBits0 = other._hasBits0;
          isMultiPart_ = other.isMultiPart_;
          contentType_ = other.contentType_;
          size_ = other.size_;
          seq_ = other.seq_;
          fileName_ = other.fileName_;
          fileType_ = other.fileType_;
          md5_ = other.md5_;
          description_ = other.description_;
          // Unknown fields and extensions are cloned, so later changes on one copy don't show in
          // the other.
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
          _extensions = pb::ExtensionSet.Clone(other._extensions);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public MetaData Clone() {
          return new MetaData(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool IsMultiPart {
          // When the bit is clear this returns the default, even if the backing field still holds
          // a value from before a Clear.
          get { if ((_hasBits0 & 1) != 0) { return isMultiPart_; } else { return IsMultiPartDefaultValue; } }
          set {
            _hasBits0 |= 1;
            isMultiPart_ = value;
          }
        }
        /// <summary>Gets whether the "is_multi_part" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasIsMultiPart {
          get { return (_hasBits0 & 1) != 0; }
        }
        /// <summary>Clears the value of the "is_multi_part" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearIsMultiPart() {
          // Clearing drops only the presence bit. The old value stays in the backing field, but
          // the getter hides it and the writer skips it.
          _hasBits0 &= ~1;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string ContentType {
          get { return contentType_ ?? ContentTypeDefaultValue; }
          set {
            // Null is rejected here; use ClearContentType to mark the field absent. Setting ""
            // marks it present with an empty value, and that value is still written.
            contentType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "content_type" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasContentType {
          // Presence means the backing field is non-null, so an empty string counts as set.
          get { return contentType_ != null; }
        }
        /// <summary>Clears the value of the "content_type" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearContentType() {
          contentType_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ulong Size {
          get { if ((_hasBits0 & 2) != 0) { return size_; } else { return SizeDefaultValue; } }
          set {
            _hasBits0 |= 2;
            size_ = value;
          }
        }
        /// <summary>Gets whether the "size" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasSize {
          get { return (_hasBits0 & 2) != 0; }
        }
        /// <summary>Clears the value of the "size" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearSize() {
          _hasBits0 &= ~2;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ulong Seq {
          get { if ((_hasBits0 & 4) != 0) { return seq_; } else { return SeqDefaultValue; } }
          set {
            _hasBits0 |= 4;
            seq_ = value;
          }
        }
        /// <summary>Gets whether the "seq" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasSeq {
          get { return (_hasBits0 & 4) != 0; }
        }
        /// <summary>Clears the value of the "seq" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearSeq() {
          _hasBits0 &= ~4;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string FileName {
          get { return fileName_ ?? FileNameDefaultValue; }
          set {
            fileName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "file_name" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasFileName {
          get { return fileName_ != null; }
        }
        /// <summary>Clears the value of the "file_name" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearFileName() {
          fileName_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string FileType {
          get { return fileType_ ?? FileTypeDefaultValue; }
          set {
            fileType_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "file_type" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasFileType {
          get { return fileType_ != null; }
        }
        /// <summary>Clears the value of the "file_type" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearFileType() {
          fileType_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Md5 {
          get { return md5_ ?? Md5DefaultValue; }
          set {
            md5_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "md5" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasMd5 {
          get { return md5_ != null; }
        }
        /// <summary>Clears the value of the "md5" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearMd5() {
          md5_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Description {
          get { return description_ ?? DescriptionDefaultValue; }
          set {
            description_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "description" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasDescription {
          get { return description_ != null; }
        }
        /// <summary>Clears the value of the "description" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearDescription() {
          description_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          // Objects that aren't MetaData become null through "as", and the typed overload treats
          // null as unequal.
          return Equals(other as MetaData);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(MetaData other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          // Fields are compared through their getters, so an absent field and one set to its
          // default value compare equal.
          if (IsMultiPart != other.IsMultiPart) return false;
          if (ContentType != other.ContentType) return false;
          if (Size != other.Size) return false;
          if (Seq != other.Seq) return false;
          if (FileName != other.FileName) return false;
          if (FileType != other.FileType) return false;
          if (Md5 != other.Md5) return false;
          if (Description != other.Description) return false;
          // Extensions and unknown fields take part in equality, so two messages that differ only
          // in unrecognised data are unequal.
          if (!Equals(_extensions, other._extensions)) {
            return false;
          }
          return Equals(_unknownFields, other._unknownFields);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          // Only present fields are mixed into the hash.
          int hash = 1;
          if (HasIsMultiPart) hash ^= IsMultiPart.GetHashCode();
          if (HasContentType) hash ^= ContentType.GetHashCode();
          if (HasSize) hash ^= Size.GetHashCode();
          if (HasSeq) hash ^= Seq.GetHashCode();
          if (HasFileName) hash ^= FileName.GetHashCode();
          if (HasFileType) hash ^= FileType.GetHashCode();
          if (HasMd5) hash ^= Md5.GetHashCode();
          if (HasDescription) hash ^= Description.GetHashCode();
          if (_extensions != null) {
            hash ^= _extensions.GetHashCode();
          }
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Fields are written in field-number order and only when present. Tag 8 is field 1 as a
          // varint (1 << 3 | 0), and 18 is field 2 length-delimited (2 << 3 | 2).
          if (HasIsMultiPart) {
            output.WriteRawTag(8);
            output.WriteBool(IsMultiPart);
          }
          if (HasContentType) {
            output.WriteRawTag(18);
            output.WriteString(ContentType);
          }
          if (HasSize) {
            // Tag 24 is field 3 as a varint, and 32 below is field 4 as a varint.
            output.WriteRawTag(24);
            output.WriteUInt64(Size);
          }
          if (HasSeq) {
            output.WriteRawTag(32);
            output.WriteUInt64(Seq);
          }
          if (HasFileName) {
            // Tags 42, 50, 58 and 66 are fields 5 to 8, all length-delimited.
            output.WriteRawTag(42);
            output.WriteString(FileName);
          }
          if (HasFileType) {
            output.WriteRawTag(50);
            output.WriteString(FileType);
          }
          if (HasMd5) {
            output.WriteRawTag(58);
            output.WriteString(Md5);
          }
          if (HasDescription) {
            output.WriteRawTag(66);
            output.WriteString(Description);
          }
          // Extensions and then unknown fields follow the known fields, so data this build doesn't
          // recognise survives a round trip.
          if (_extensions != null) {
            _extensions.WriteTo(ref output);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          // This must agree byte for byte with InternalWriteTo, because enclosing messages use
          // this result as the length prefix. A field added to one method and not the other
          // corrupts the framing.
          int size = 0;
          if (HasIsMultiPart) {
            // One tag byte plus one varint byte, since a bool encodes as 0 or 1.
            size += 1 + 1;
          }
          if (HasContentType) {
            // Tag byte, then length prefix, then UTF-8 bytes. For example "text/plain" is 10
            // bytes, so it adds 1 + 1 + 10 = 12.
            size += 1 + pb::CodedOutputStream.ComputeStringSize(ContentType);
          }
          if (HasSize) {
            // A UInt64 varint takes 1 to 10 bytes at 7 bits each. A size of 300 needs 2 bytes, so
            // the field adds 3.
            size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Size);
          }
          if (HasSeq) {
            size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Seq);
          }
          if (HasFileName) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(FileName);
          }
          if (HasFileType) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(FileType);
          }
          if (HasMd5) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Md5);
          }
          if (HasDescription) {
            size += 1 + pb::CodedOutputStream.ComputeStringSize(Description);
          }
          if (_extensions != null) {
            size += _extensions.CalculateSize();
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(MetaData other) {
          if (other == null) {
            return;
          }
          // Only fields present in the source overwrite this instance; fields the source lacks
          // keep their current values.
          if (other.HasIsMultiPart) {
            IsMultiPart = other.IsMultiPart;
          }
          if (other.HasContentType) {
            ContentType = other.ContentType;
          }
          if (other.HasSize) {
            Size = other.Size;
          }
          if (other.HasSeq) {
            Seq = other.Seq;
          }
          if (other.HasFileName) {
            FileName = other.FileName;
          }
          if (other.HasFileType) {
            FileType = other.FileType;
          }
          if (other.HasMd5) {
            Md5 = other.Md5;
          }
          if (other.HasDescription) {
            Description = other.Description;
          }
          pb::ExtensionSet.MergeFrom(ref _extensions, other._extensions);
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          // Each case overwrites the field, so when a tag appears twice in the input the later
          // value wins.
          switch(tag) {
            case 8: {
              IsMultiPart = input.ReadBool();
              continue;
            }
            case 18: {
              ContentType = input.ReadString();
              continue;
            }
            case 24: {
              Size = input.ReadUInt64();
              continue;
            }
            case 32: {
              Seq = input.ReadUInt64();
              continue;
            }
            case 42: {
              FileName = input.ReadString();
              continue;
            }
            case 50: {
              FileType = input.ReadString();
              continue;
            }
            case 58: {
              Md5 = input.ReadString();
              continue;
            }
            case 66: {
              Description = input.ReadString();
              continue;
            }
          }
          // Tags the switch doesn't match are offered to registered extensions first. Only those
          // no extension claims are kept as unknown fields.
          if (pb::ExtensionSet.TryMergeFieldFrom(ref _extensions, ref input)) {
            continue;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          }
        }
        /// <summary>
        /// Get a single value extension
        /// </summary>
        public TValue GetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        /// <summary>
        /// Get a repeated value extension
        /// </summary>
        public pbc::RepeatedField<TValue> GetExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        /// <summary>
        /// Returns a mutable field containing the repeated extensions.
        /// This will automatically add the extension to the list of known extensions.
        /// </summary>
        public pbc::RepeatedField<TValue> GetOrInitializeExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          return pb::ExtensionSet.GetOrInitialize(ref _extensions, extension);
        }
        /// <summary>
        /// Set a single value extension
        /// </summary>
        public void SetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension, TValue value) {
          pb::ExtensionSet.Set(ref _extensions, extension, value);
        }
        /// <summary>
        /// Returns true if extension is set
        /// </summary>
        public bool HasExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          return pb::ExtensionSet.Has(ref _extensions, extension);
        }
        /// <summary>
        /// Clears the value of the specified extension
        /// </summary>
        public void ClearExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
        /// <summary>
        /// Clears the value of the specified extension
        /// </summary>
        public void ClearExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
      }

      public sealed partial class Metric : pb::IMessage<Metric>, pb::IBufferMessage {
        /// <summary>Field number for the "name" field.</summary>
        public const int NameFieldNumber = 1;

        private string name_;

        /// <summary>Field number for the "alias" field.</summary>
        public const int AliasFieldNumber = 2;

        private ulong alias_;

        /// <summary>Field number for the "timestamp" field.</summary>
        public const int TimestampFieldNumber = 3;

        private ulong timestamp_;

        /// <summary>Field number for the "datatype" field.</summary>
        public const int DatatypeFieldNumber = 4;

        private uint datatype_;

        /// <summary>Field number for the "is_historical" field.</summary>
        public const int IsHistoricalFieldNumber = 5;

        private bool isHistorical_;

        /// <summary>Field number for the "is_transient" field.</summary>
        public const int IsTransientFieldNumber = 6;

        private bool isTransient_;

        /// <summary>Field number for the "is_null" field.</summary>
        public const int IsNullFieldNumber = 7;

        private bool isNull_;

        /// <summary>Field number for the "metadata" field.</summary>
        public const int MetadataFieldNumber = 8;
        private global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData metadata_;

        /// <summary>Field number for the "properties" field.</summary>
        public const int PropertiesFieldNumber = 9;
        private global::Org.Eclipse.Tahu.Protobuf.Payload.Types.PropertySet properties_;

        /// <summary>Field number for the "int_value" field.</summary>
        public const int IntValueFieldNumber = 10;
        /// <summary>Field number for the "long_value" field.</summary>
        public const int LongValueFieldNumber = 11;
        /// <summary>Field number for the "float_value" field.</summary>
        public const int FloatValueFieldNumber = 12;
        /// <summary>Field number for the "double_value" field.</summary>
        public const int DoubleValueFieldNumber = 13;
        /// <summary>Field number for the "boolean_value" field.</summary>
        public const int BooleanValueFieldNumber = 14;
        /// <summary>Field number for the "string_value" field.</summary>
        public const int StringValueFieldNumber = 15;
        /// <summary>Field number for the "bytes_value" field.</summary>
        public const int BytesValueFieldNumber = 16;
        /// <summary>Field number for the "dataset_value" field.</summary>
        public const int DatasetValueFieldNumber = 17;
        /// <summary>Field number for the "template_value" field.</summary>
        public const int TemplateValueFieldNumber = 18;
        /// <summary>Field number for the "extension_value" field.</summary>
        public const int ExtensionValueFieldNumber = 19;
        /// <summary>
        /// Holds whichever oneof member is set, and valueCase_ records which one. Any cast of this
        /// object must follow the case.
        /// </summary>
        private object value_;

        private ValueOneofCase valueCase_ = ValueOneofCase.None;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          // Index 6 is this message's position among Payload's nested types, so it must follow the
          // declaration order in the schema.
          get { return global::Org.Eclipse.Tahu.Protobuf.Payload.Descriptor.NestedTypes[6]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public Metric() {
        }

        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// Presence bits for the scalar fields: 1 is alias, 2 is timestamp, 4 is datatype, 8 is
        /// is_historical, 16 is is_transient and 32 is is_null. Name tracks presence through a null
        /// backing field instead.
        /// </summary>
        private int _hasBits0;


        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public Metric(Metric other) : this() {
          _hasBits0 = other._hasBits0;
          name_ = other.name_;
          alias_ = other.alias_;
          timestamp_ = other.timestamp_;
          datatype_ = other.datatype_;
          isHistorical_ = other.isHistorical_;
          isTransient_ = other.isTransient_;
          isNull_ = other.isNull_;
          // Nested messages are deep-cloned, so changes to the copy's metadata or properties never
          // reach the source.
          metadata_ = other.metadata_ != null ? other.metadata_.Clone() : null;
          properties_ = other.properties_ != null ? other.properties_.Clone() : null;
          // Only the active oneof member is copied. Message-typed members are cloned so the copy
          // owns them, while scalar, string and bytes members are assigned.
          switch (other.ValueCase) {
            case ValueOneofCase.IntValue:
              IntValue = other.IntValue;
              break;
            case ValueOneofCase.LongValue:
              LongValue = other.LongValue;
              break;
            case ValueOneofCase.FloatValue:
              FloatValue = other.FloatValue;
              break;
            case ValueOneofCase.DoubleValue:
              DoubleValue = other.DoubleValue;
              break;
            case ValueOneofCase.BooleanValue:
              BooleanValue = other.BooleanValue;
              break;
            case ValueOneofCase.StringValue:
              StringValue = other.StringValue;
              break;
            case ValueOneofCase.BytesValue:
              BytesValue = other.BytesValue;
              break;
            case ValueOneofCase.DatasetValue:
              DatasetValue = other.DatasetValue.Clone();
              break;
            case ValueOneofCase.TemplateValue:
              TemplateValue = other.TemplateValue.Clone();
              break;
            case ValueOneofCase.ExtensionValue:
              ExtensionValue = other.ExtensionValue.Clone();
              break;
          }

          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public Metric Clone() {
          return new Metric(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string Name {
          get { return name_ ?? NameDefaultValue; }
          set {
            name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }
        /// <summary>Gets whether the "name" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasName {
          get { return name_ != null; }
        }
        /// <summary>Clears the value of the "name" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearName() {
          name_ = null;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ulong Alias {
          get { if ((_hasBits0 & 1) != 0) { return alias_; } else { return AliasDefaultValue; } }
          set {
            _hasBits0 |= 1;
            alias_ = value;
          }
        }
        /// <summary>Gets whether the "alias" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasAlias {
          get { return (_hasBits0 & 1) != 0; }
        }
        /// <summary>Clears the value of the "alias" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearAlias() {
          _hasBits0 &= ~1;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public ulong Timestamp {
          get { if ((_hasBits0 & 2) != 0) { return timestamp_; } else { return TimestampDefaultValue; } }
          set {
            _hasBits0 |= 2;
            timestamp_ = value;
          }
        }
        /// <summary>Gets whether the "timestamp" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasTimestamp {
          get { return (_hasBits0 & 2) != 0; }
        }
        /// <summary>Clears the value of the "timestamp" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearTimestamp() {
          _hasBits0 &= ~2;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public uint Datatype {
          get { if ((_hasBits0 & 4) != 0) { return datatype_; } else { return DatatypeDefaultValue; } }
          set {
            _hasBits0 |= 4;
            datatype_ = value;
          }
        }
        /// <summary>Gets whether the "datatype" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasDatatype {
          get { return (_hasBits0 & 4) != 0; }
        }
        /// <summary>Clears the value of the "datatype" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearDatatype() {
          _hasBits0 &= ~4;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool IsHistorical {
          get { if ((_hasBits0 & 8) != 0) { return isHistorical_; } else { return IsHistoricalDefaultValue; } }
          set {
            _hasBits0 |= 8;
            isHistorical_ = value;
          }
        }
        /// <summary>Gets whether the "is_historical" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasIsHistorical {
          get { return (_hasBits0 & 8) != 0; }
        }
        /// <summary>Clears the value of the "is_historical" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearIsHistorical() {
          _hasBits0 &= ~8;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool IsTransient {
          // BytesValueFieldNumber is 16, which is the same value as the is_transient presence bit.
          // The mask used here therefore depends on that constant staying 16, and the same holds
          // for HasIsTransient and ClearIsTransient.
          get { if ((_hasBits0 & BytesValueFieldNumber) != 0) { return isTransient_; } else { return IsTransientDefaultValue; } }
          set {
            _hasBits0 |= BytesValueFieldNumber;
            isTransient_ = value;
          }
        }
        /// <summary>Gets whether the "is_transient" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasIsTransient {
          get { return (_hasBits0 & BytesValueFieldNumber) != 0; }
        }
        /// <summary>Clears the value of the "is_transient" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearIsTransient() {
          _hasBits0 &= ~BytesValueFieldNumber;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool IsNull {
          get { if ((_hasBits0 & 32) != 0) { return isNull_; } else { return IsNullDefaultValue; } }
          set {
            _hasBits0 |= 32;
            isNull_ = value;
          }
        }
        /// <summary>Gets whether the "is_null" field is set</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool HasIsNull {
          get { return (_hasBits0 & 32) != 0; }
        }
        /// <summary>Clears the value of the "is_null" field</summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void ClearIsNull() {
          _hasBits0 &= ~32;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Org.Eclipse.Tahu.Protobuf.Payload.Types.MetaData Metadata {
          // Metadata has no presence bit: null means absent, and the setter accepts null.
          get { return metadata_; }
          set {
            metadata_ = value;
          }
        }
      }
    }
    #endregion
  }
}
