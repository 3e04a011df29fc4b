/*
 * Marks a stored result as a protobuf-net message whose six optional members are written under
 * fixed tag numbers. Fields it has no member for are kept in the extension object, so they are
 * written back out.
 */
namespace Lanlefen.DB
{
	/// <summary>
	/// One stored result: at most one of its members is set, and GetResultType tells which.
	/// </summary>
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ProtoResult")]
	public class ProtoResult : global::ProtoBuf.IExtensible
	{
		public ProtoResult() {}

		/// <summary>
		/// The numbers 1 to 6 identify the members in stored data, so changing one makes existing
		/// data read into the wrong member or none.
		/// </summary>
		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"image")]
		public Image Image { get; set; }

		[global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"acqCol")]
		public AcqCol AcqCol { get; set; }

		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"acqGrp")]
		public AcqGrp AcqGrp { get; set; }

		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"acqDat")]
		public AcqDat AcqDat { get; set; }

		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"textNode")]
		public TextNote TextNode { get; set; }

		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"cantileverInfo")]
		public CantileverInfo CantileverInfo { get; set; }

		/// <summary>
		/// Created on demand by Extensible.GetExtensionObject; it holds fields read from data that
		/// this class has no member for.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
