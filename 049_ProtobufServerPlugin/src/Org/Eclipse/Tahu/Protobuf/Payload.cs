/*
 * Defines a Metric message whose value is one of several typed fields, and a nested
 * MetricValueExtension message that stores nothing but extensions and unknown fields. Every
 * extension accessor hands the shared _extensions set by reference to the protobuf ExtensionSet
 * helpers, so the set can be created when first needed. Parsing runs from
 * MergeFrom(CodedInputStream) through ReadRawMessage into InternalMergeFrom. There each tag is
 * first offered to the extension set, and anything left over is kept as an unknown field.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Org.Eclipse.Tahu.Protobuf {

#region Messages
public sealed partial class Payload : pb::IExtendableMessage<Payload> {
  #region Nested types
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
/// <summary>Holder for nested types.</summary>
public static partial class Types {
  public sealed partial class Metric : pb::IMessage<Metric>, pb::IBufferMessage {

    /// <summary>
    /// Reports which member of the Metric value oneof is set; each case number matches that field's
    /// protobuf field number, and None (0) means no value is set.
    /// </summary>
    public enum ValueOneofCase {
      None = 0,
      IntValue = 10,
      LongValue = 11,
      FloatValue = 12,
      DoubleValue = 13,
      BooleanValue = 14,
      StringValue = 15,
      BytesValue = 16,
      DatasetValue = 17,
      TemplateValue = 18,
      ExtensionValue = 19,
    }

    #region Nested types
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    /// <summary>Container for nested types declared in the Metric message type.</summary>
    public static partial class Types {
      /// <summary>
      /// Defines a message containing extensions.
      /// </summary>
      public sealed partial class MetricValueExtension : pb::IExtendableMessage<MetricValueExtension>, pb::IBufferMessage {
        #region Extensions
        /// <summary>
        /// Reads a singular extension value from the shared extension set.
        /// </summary>
        public TValue GetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        public pbc::RepeatedField<TValue> GetExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          return pb::ExtensionSet.Get(ref _extensions, extension);
        }
        /// <summary>
        /// Unlike the GetExtension overload above, this creates the repeated field when it is
        /// absent, so callers can append to the returned list straight away.
        /// </summary>
        public pbc::RepeatedField<TValue> GetOrInitializeExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          return pb::ExtensionSet.GetOrInitialize(ref _extensions, extension);
        }
        /// <summary>
        /// Passing _extensions by ref lets ExtensionSet create the set on the first write.
        /// </summary>
        public void SetExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension, TValue value) {
          pb::ExtensionSet.Set(ref _extensions, extension, value);
        }
        public bool HasExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          return pb::ExtensionSet.Has(ref _extensions, extension);
        }
        public void ClearExtension<TValue>(pb::Extension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
        public void ClearExtension<TValue>(pb::RepeatedExtension<global::Org.Eclipse.Tahu.Protobuf.Payload.Types.Metric.Types.MetricValueExtension, TValue> extension) {
          pb::ExtensionSet.Clear(ref _extensions, extension);
        }
        #endregion

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void MergeFrom(MetricValueExtension other) {
          // Merging from null does nothing.
          if (other == null) {
            return;
          }
          // Extensions from other are merged into this set, then its unknown fields are appended
          // to ours.
          pb::ExtensionSet.MergeFrom(ref _extensions, other._extensions);
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // ReadTag returns 0 at the end of the input, which ends the loop.
          while ((tag = input.ReadTag()) != 0) {
          // A tag that matches a registered extension is consumed here; any other tag falls
          // through and is stored as an unknown field, so it is not lost when the message is
          // written again.
          if(pb::ExtensionSet.TryMergeFieldFrom(ref _extensions, ref input)) {
            continue;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          }
        }
        /// <summary>
        /// The parser builds each message by starting from an empty MetricValueExtension and
        /// merging the input into it.
        /// </summary>
        private static readonly pb::MessageParser<MetricValueExtension> _parser = new pb::MessageParser<MetricValueExtension>(() => new MetricValueExtension());
      }
    }
    #endregion

  }
}
  #endregion Nested types
}
#endregion Messages
}
#endregion Designer generated code
