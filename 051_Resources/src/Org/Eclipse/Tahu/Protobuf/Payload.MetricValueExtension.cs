using System;
using pb = global::Google.Protobuf;
namespace Org.Eclipse.Tahu.Protobuf {

  #region Messages
  /// <summary>
  /// The sparkplug payload
  /// </summary>
  public sealed partial class Payload : pb::IExtendableMessage<Payload> {
    /// <summary>Container for nested types declared in the Payload message type.</summary>
    public static partial class Types {
      /// <summary>
      /// Container for a metric
      /// </summary>
      public sealed partial class Metric : pb::IMessage<Metric> {
        /// <summary>Container for nested types declared in the Metric message type.</summary>
        public static partial class Types {
          /// <summary>
          /// A nested MetricValueExtension that can be used as an extension point
          /// </summary>
          public sealed partial class MetricValueExtension : pb::IExtendableMessage<MetricValueExtension>  {
            /// <summary>
            /// The parser builds each message into a fresh MetricValueExtension, so parsed messages
            /// never share state.
            /// </summary>
            private static readonly pb::MessageParser<MetricValueExtension> _parser = new pb::MessageParser<MetricValueExtension>(() => new MetricValueExtension());
            /// <summary>
            /// Gets the value of the specified repeated extension field, or a default value if it is not set.
            /// </summary>
            public pb::Collections.RepeatedField<TValue> GetExtension<TValue>(pb::RepeatedExtension<MetricValueExtension, TValue> extension) {
              // For an extension that was never set, the returned list is not stored on the
              // message, so items added to it are lost. Use GetOrInitializeExtension when adding.
              return pb::ExtensionSet.Get(ref _extensions, extension);
            }
            /// <summary>
            /// Gets the value of the specified repeated extension field, initializing it if it is not already set.
            /// </summary>
            public pb::Collections.RepeatedField<TValue> GetOrInitializeExtension<TValue>(pb::RepeatedExtension<MetricValueExtension, TValue> extension) {
              // Creates and stores an empty list on first use, so later additions are kept and
              // HasExtension then reports it as set.
              return pb::ExtensionSet.GetOrInitialize(ref _extensions, extension);
            }
            /// <summary>
            /// Sets the value of the specified extension field.
            /// </summary>
            public void SetExtension<TValue>(pb::Extension<MetricValueExtension, TValue> extension, TValue value) {
              // _extensions is passed by ref because the set is created lazily and stays null
              // until an extension is first stored.
              pb::ExtensionSet.Set(ref _extensions, extension, value);
            }
            /// <summary>
            /// Tests whether the specified extension is set.
            /// </summary>
            public bool HasExtension<TValue>(pb::Extension<MetricValueExtension, TValue> extension) {
              return pb::ExtensionSet.Has(ref _extensions, extension);
            }
            /// <summary>
            /// Clears the value of the specified extension field.
            /// </summary>
            public void ClearExtension<TValue>(pb::Extension<MetricValueExtension, TValue> extension) {
              pb::ExtensionSet.Clear(ref _extensions, extension);
            }
            /// <summary>
            /// Clears the value of the specified repeated extension field.
            /// </summary>
            public void ClearExtension<TValue>(pb::RepeatedExtension<MetricValueExtension, TValue> extension) {
              pb::ExtensionSet.Clear(ref _extensions, extension);
            }
          }
        }

        /// <summary>Enum of possible cases for the "value" oneof.</summary>
        public enum ValueOneofCase {
          /// <summary>
          /// Each case value equals the protobuf field number of its member in the oneof, 10 to 19.
          /// None means no value field is set.
          /// </summary>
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

      }
    }
  }
  #endregion
}
