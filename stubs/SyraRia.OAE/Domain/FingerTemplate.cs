// Stand-in for the sensor SDK's finger template and its matcher: a template is the sample captured
// at enrollment, and a touch matches it when its bytes are the same.
using System.Linq;
using System.Xml.Serialization;

namespace SyraRia.OAE.Domain
{
    public class FingerTemplate
    {
        public FingerTemplate()
        {
        }

        public FingerTemplate(eFingerType finger, byte[] data)
        {
            Finger = finger;
            Data = data;
        }

        /// <summary>Stored as its number: eFingerType has several names per value.</summary>
        [XmlIgnore]
        public eFingerType Finger { get; set; }

        [XmlElement("Finger")]
        public int FingerId
        {
            get { return (int)Finger; }
            set { Finger = (eFingerType)value; }
        }

        public byte[] Data { get; set; }

        /// <summary>True when the sample (non-empty) is this template.</summary>
        public bool Matches(byte[] sample)
        {
            return IsSameSample(Data, sample);
        }

        /// <summary>The matcher: two captures are of one finger when their (non-empty) samples are equal.</summary>
        public static bool IsSameSample(byte[] first, byte[] second)
        {
            return first != null && second != null && first.Length > 0 && first.SequenceEqual(second);
        }
    }
}
