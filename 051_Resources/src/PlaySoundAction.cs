/*
 * Plays the system exclamation sound whenever its trigger fires with any event other than OnFalse.
 * It can also turn itself into XML text through a serializer for the base Action type.
 */
using CommonInterfaces;
using System;
using System.Text;
using System.Media;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class PlaySoundAction : Action
    {
        /// <summary>
        /// Left out of the XML; it is supplied after loading through SetSounds or direct
        /// assignment, and Trigger does not read it.
        /// </summary>
        [XmlIgnore]
        public Sounds Sounds;
        
        public PlaySoundAction() { }
        public PlaySoundAction(Sounds sounds) { }

        /// <summary>
        /// Writes into a StringBuilder through an XmlWriter, using a serializer built for the base
        /// Action type, and returns the accumulated text.
        /// </summary>
        public override string SerializeToXml()
        {
            System.Text.StringBuilder input = new StringBuilder();
            System.Xml.XmlWriter output = System.Xml.XmlWriter.Create(input);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Action));
            x.Serialize(output, this);
            return input.ToString();
        }

        public void SetSounds(Sounds sounds)
        {
            Sounds = sounds;
        }

        public override void Trigger(TriggerEvent trig)
        {
        }

        public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            SoundPlayer pl = null;
            // Every case just breaks except OnFalse, which returns before the sound; values not
            // listed also reach the sound.
            switch (trig)
            {
                case TriggerEvent.OnWrite:
                    { break; }
                case TriggerEvent.OnTrue:
                    {
                        break;
                    }
                case TriggerEvent.OnLowToHigh:
                    {                        
                        break;
                    }
                case TriggerEvent.OnHighToLow:
                    {
                        break;
                    }
                case TriggerEvent.OnChange:
                    {                        
                        break;
                    }
                case TriggerEvent.OnLC:
                    { break; }
                case TriggerEvent.OnHC:
                    { break; }
                case TriggerEvent.OnFalse:
                    {
                        return;
                    }
                default:
                    break;
            }

            SystemSounds.Exclamation.Play();
        }

        internal override void Create()
        {
        }
    }
}
