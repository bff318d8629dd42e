/*
 * Plain data classes for a training result filter, laid out for XmlSerializer: a MetadataFilter
 * holds an Info header, preprocessor values, and separate day and night processor settings,
 * alongside internal Metadata and Attribute records.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.UILogic
{
    [Serializable]
    public class TrainingResultFilter
    {
        public MetadataFilter MetadataFilter;
    }
    [Serializable]
    public class MetadataFilter
    {
        public Info Info;
        public PreprocessorParameters PreprocessorParameters;
        public ProcessorParameters ProcessorParametersDay;
        public ProcessorParameters ProcessorParametersNight;
    }
    [Serializable]
    public class Info
    {
        public int Version;
        public string Id;
        public string Description;
    }
    [Serializable]
    public class PreprocessorParameters
    {
        public double A;
        public double B;
    }
    [Serializable]
    public class ProcessorParameters
    {
        public int Parameter;
        public string Value;
        public byte IsCh2ForTP;
        public int Id;
        /// <summary>
        /// XmlSerializer skips [XmlIgnore] fields, so DoesErrorDecrease, isEqualType and the
        /// thresholds are not written out and keep their initial values after deserialization.
        /// </summary>
        [XmlIgnore]
        public bool DoesErrorDecrease = false;
        /// <summary>
        /// Ch1 and Ch2 have the same type as their parent, so settings can nest per channel; null
        /// channels are left out of the XML.
        /// </summary>
        public ProcessorParameters Ch1;
        public ProcessorParameters Ch2;
        [XmlIgnore]
        public bool isEqualType;
        [XmlIgnore]
        public double dthreshold = 0;
        [XmlIgnore]
        public int ithreshold = 0;
    }

    internal class Metadata
    {
        public int ObjId;
        public int ClassID;
        public double Confidence;
        public double PositionX;
        public double PositionY;
        public double Height;
        public double Width;
        public double AspectRatio;
    }

    /// <summary>
    /// Inside this namespace, the name Attribute refers to this class rather than System.Attribute,
    /// even with the using System directive above.
    /// </summary>
    internal class Attribute
    {
        public string label;
        public TreeAttribute ID;
        public bool isEqualType;
        public List<double> dthreshold_set;
        public List<int> ithreshold_set;
    }

}
