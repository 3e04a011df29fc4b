/*
 * Declares protobuf-net message contracts for stored results (cantilever settings, images, text
 * notes and acquisition data) and an extension class that classifies a ProtoResult by which of its
 * parts is set. Optional fields share one pattern: a nullable backing field, a getter that
 * substitutes a default, a Specified flag, and ShouldSerialize/Reset methods. With this pattern an
 * unset field is left out rather than written as its default. Every contract implements
 * IExtensible, so unknown fields read during deserialization are kept with the object.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Lanlefen.DB
{

	/// <summary>
	/// Tags 1 to 3 are required. springConstant, sensitivity and contactType are optional and
	/// follow the nullable pattern.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"CantileverInfo")]
	public class CantileverInfo : global::ProtoBuf.IExtensible
	{
      public CantileverInfo() {}
      

		private string _typeName;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"typeName", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string typeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}
		private double _width;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"width", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double width
		{
			get { return _width; }
			set { _width = value; }
		}
		private double _length;
		[global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"length", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double length
		{
			get { return _length; }
			set { _length = value; }
		}
		/// <summary>
		/// Null means unset. The getter then reads 0 and springConstantSpecified is false, which
		/// lets a stored 0 be told apart from a missing value.
		/// </summary>
		private double? _springConstant;
		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"springConstant", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double springConstant
		{
			get { return _springConstant ?? default(double); }
			set { _springConstant = value; }
		}
		[XmlIgnore]
      [Browsable(false)]
		public bool springConstantSpecified
		{
			get { return _springConstant != null; }
			// This acts only when the requested state differs from the current one. Setting true
			// on an unset field stores the current getter value (0 here), and setting false clears
			// the field to null. Repeating the current state does nothing.
			set { if (value == (_springConstant == null)) _springConstant = value ? springConstant : (double?)null; }
		}
		/// <summary>
		/// These follow the ShouldSerialize/Reset naming convention recognised by serializers and
		/// component-model tools, and tie both to the Specified flag.
		/// </summary>
		private bool ShouldSerializespringConstant() { return springConstantSpecified; }
		private void ResetspringConstant() { springConstantSpecified = false; }

		private double? _sensitivity;
		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"sensitivity", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double sensitivity
		{
			get { return _sensitivity ?? default(double); }
			set { _sensitivity = value; }
		}
		[XmlIgnore]
      [Browsable(false)]
      public bool sensitivitySpecified
		{
			get { return _sensitivity != null; }
			set { if (value == (_sensitivity == null)) _sensitivity = value ? sensitivity : (double?)null; }
		}

		private bool ShouldSerializesensitivity() { return sensitivitySpecified; }
		private void Resetsensitivity() { sensitivitySpecified = false; }

		[global::ProtoBuf.ProtoContract(Name=@"ContactTypes")]
		public enum ContactTypes
		{
			[global::ProtoBuf.ProtoEnum(Name=@"Sphere2Sphere", Value=1)]
			Sphere2Sphere = 1,
			[global::ProtoBuf.ProtoEnum(Name=@"Sphere2Plane", Value=2)]
			Sphere2Plane = 2,
			[global::ProtoBuf.ProtoEnum(Name=@"Pyramid2Plane", Value=3)]
			Pyramid2Plane = 3
		}

		private ContactTypes? _contactType;
		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"contactType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public ContactTypes contactType
		{
			// An unset contact type reads as Sphere2Sphere, so only contactTypeSpecified tells it
			// apart from an explicit Sphere2Sphere.
			get { return _contactType ?? ContactTypes.Sphere2Sphere; }
			set { _contactType = value; }
		}

		[XmlIgnore]
      [Browsable(false)]
		public bool contactTypeSpecified
		{
			get { return _contactType != null; }
			set { if (value == (_contactType == null)) _contactType = value ? contactType : (ContactTypes?)null; }
		}
		private bool ShouldSerializecontactType() { return contactTypeSpecified; }
		private void ResetcontactType() { contactTypeSpecified = false; }
		/// <summary>
		/// This holds protobuf-net extension data. GetExtensionObject creates the object only when
		/// createIfMissing is true.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Holds encoded image bytes. Both fields are required, and NetPng is the only declared
	/// encoding.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Image")]
	public class Image : global::ProtoBuf.IExtensible
	{
      public Image() {}

		[global::ProtoBuf.ProtoContract(Name=@"Encodings")]
		public enum Encodings
		{
			
			[global::ProtoBuf.ProtoEnum(Name=@"NetPng", Value=1)]
			NetPng = 1
		}

      private Encodings _encoding;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"encoding", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public Encodings encoding
		{
			get { return _encoding; }
			set { _encoding = value; }
		}

      private byte[] _imageData;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"imageData", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public byte[] imageData
		{
			get { return _imageData; }
			set { _imageData = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// A text note whose format and text are both required. PlainString is the only declared
	/// format.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TextNote")]
	public class TextNote : global::ProtoBuf.IExtensible
	{
		public TextNote() {}

		[global::ProtoBuf.ProtoContract(Name=@"TextFormats")]
		public enum TextFormats
		{
			
			[global::ProtoBuf.ProtoEnum(Name=@"PlainString", Value=1)]
			PlainString = 1
		}
		private TextFormats _format;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"format", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public TextFormats format
		{
			get { return _format; }
			set { _format = value; }
		}
		private string _text;
		[global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"text", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string text
		{
			get { return _text; }
			set { _text = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Carries only an optional intention. When unset it reads as StdSpec, the member with value 0.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AcqCol")]
	public class AcqCol : global::ProtoBuf.IExtensible
	{
		public AcqCol() {}
		

		[global::ProtoBuf.ProtoContract(Name=@"Intentions")]
		public enum Intentions
		{
			[global::ProtoBuf.ProtoEnum(Name=@"StdSpec", Value=0)]
			StdSpec = 0,
			[global::ProtoBuf.ProtoEnum(Name=@"Sweep", Value=1)]
			Sweep = 1,
			[global::ProtoBuf.ProtoEnum(Name=@"Any", Value=2)]
			Any = 2
		}
		private Intentions? _intention;
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"intention", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public Intentions intention
		{
			get { return _intention ?? Intentions.StdSpec; }
			set { _intention = value; }
		}
		[XmlIgnore]
      [Browsable(false)]
		public bool intentionSpecified
		{
			get { return _intention != null; }
			set { if (value == (_intention == null)) _intention = value ? intention : (Intentions?)null; }
		}
		private bool ShouldSerializeintention() { return intentionSpecified; }
		private void Resetintention() { intentionSpecified = false; }

		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AcqGrp")]
	public class AcqGrp : global::ProtoBuf.IExtensible
	{
		public AcqGrp() {}

		/// <summary>
		/// The sampling rate is required and userTag is optional.
		/// </summary>
		private double _samplingRate;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"samplingRate", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public double samplingRate
		{
			get { return _samplingRate; }
			set { _samplingRate = value; }
		}
		private string _userTag;
		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"userTag", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string userTag
		{
			// Returns an empty string rather than null when unset, so reading it never yields
			// null. userTagSpecified still reports whether a tag was stored.
			get { return _userTag ?? ""; }
			set { _userTag = value; }
		}
		[XmlIgnore]
      [Browsable(false)]
		public bool userTagSpecified
		{
			get { return _userTag != null; }
			// As with the other flags, setting true on an unset tag stores the empty string that
			// the getter returns.
			set { if (value == (_userTag == null)) _userTag = value ? userTag : (string)null; }
		}
		private bool ShouldSerializeuserTag() { return userTagSpecified; }
		private void ResetuserTag() { userTagSpecified = false; }
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// One named signal with its samples. The name is required and the sample list is repeated.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AcqDat")]
	public class AcqDat : global::ProtoBuf.IExtensible
	{
		public AcqDat() {}
      

		private string _signalName;
		[global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"signalName", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public string signalName
		{
			get { return _signalName; }
			set { _signalName = value; }
		}
		/// <summary>
		/// This is a read-only property over a list created here, so callers and the deserializer
		/// add samples into it instead of replacing it. It is never null and stays empty when no
		/// samples were read.
		/// </summary>
		private readonly List<double> _data = new List<double>();
		[global::ProtoBuf.ProtoMember(2, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
		public List<double> data
		{
			get { return _data; }
		}
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}

	/// <summary>
	/// Helpers that map a ProtoResult to one kind and to a string hint for each kind.
	/// </summary>
	public static class DBTypesExtension
	{
	  /// <summary>
	  /// The members take implicit values from 0 (Empty) to 6 (CantileverInfo).
	  /// </summary>
	  public enum ProtoResultType
	  {
	    Empty,
	    Image,
	    AcqCol,
	    AcqGrp,
	    AcqDat,
	    Text,
	    CantileverInfo
	  }
	  
     /// <summary>
     /// Checks the parts in a fixed order and returns the first that is non-null, so a result with
     /// both Image and AcqDat set reports Image. If no part is set it reports Empty. A null result
     /// throws NullReferenceException at the first check.
     /// </summary>
     public static ProtoResultType GetResultType(this ProtoResult r) 
     {
        if (r.Image != null) return ProtoResultType.Image;
        if (r.AcqCol != null) return ProtoResultType.AcqCol;
        if (r.AcqGrp != null) return ProtoResultType.AcqGrp;
        if (r.AcqDat != null) return ProtoResultType.AcqDat;
	     if (r.TextNode != null) return ProtoResultType.Text;
	     if (r.CantileverInfo != null) return ProtoResultType.CantileverInfo;

        return ProtoResultType.Empty;
     }
     
     /// <summary>
     /// Joins the ProtoResult type's full name, an underscore and the kind name, so a result
     /// holding only AcqDat gives a hint ending in ProtoResult_AcqDat.
     /// </summary>
     public static string GetDBTypeHint(this ProtoResult r) 
     {
        return typeof(ProtoResult) + "_" + r.GetResultType();
     }
     
     /// <summary>
     /// Builds the same string from a kind alone, so no result instance is needed and the output
     /// matches the instance overload.
     /// </summary>
     public static string GetDBTypeHint(this ProtoResultType r) 
     {
        return typeof(ProtoResult) + "_" + r;
     }
  }
}
