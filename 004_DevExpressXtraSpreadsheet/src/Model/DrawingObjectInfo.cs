/*
 * Holds the non-geometric settings of a spreadsheet drawing object: five boolean flags packed as
 * bits of one uint, plus title, description, macro and three hyperlink strings. Clone builds a
 * fresh instance and fills it through CopyFrom. Equals and GetHashCode compare the same seven
 * fields, so an instance can act as a value in DrawingObjectInfoCache, whose default item turns on
 * both sheet flags and uses empty strings. WritePackedValues and ReadPackedValues move only the
 * flag word through a binary stream. DrawingObjectBatchInitHelper wraps a batch-init handler for
 * multi-index batch updates.
 */
#region Using Directives
using System.IO;
using DevExpress.Office;
using DevExpress.Utils;
#endregion
namespace DevExpress.XtraSpreadsheet.Model {
	#region DrawingObjectInfo
	public class DrawingObjectInfo : ICloneable<DrawingObjectInfo>, ISupportsCopyFrom<DrawingObjectInfo>, ISupportsSizeOf {
		/// <summary>
		/// Bit positions inside packedValues; with only LocksWithSheet and PrintsWithSheet set, the
		/// word is 4 | 8 = 12. Bits outside these five masks are set only by ReadPackedValues or
		/// carried over by CopyFrom.
		/// </summary>
		const uint MaskLocksWithSheet = 1u << 2;
		const uint MaskPrintsWithSheet = 1u << 3;
		const uint MaskIsPublished = 1u << 17;
		const uint MaskHidden = 1u << 18;
		const uint MaskHyperlinkClickIsExternal = 1u << 19;
		uint packedValues;
		#region Properties
		public bool LocksWithSheet { get { return GetBooleanVal(MaskLocksWithSheet); } set { SetBooleanVal(MaskLocksWithSheet, value); } }
		public bool PrintsWithSheet { get { return GetBooleanVal(MaskPrintsWithSheet); } set { SetBooleanVal(MaskPrintsWithSheet, value); } }
		public string Title { get { return title; } set { title = value; } }
		public string Description { get { return description; } set { description = value; } }
		public bool Hidden { get { return GetBooleanVal(MaskHidden); } set { SetBooleanVal(MaskHidden, value); } }
		public string HyperlinkClickTooltip { get { return hyperlinkClickTooltip; } set { hyperlinkClickTooltip = value; } }
		public string HyperlinkClickTargetFrame { get { return hyperlinkClickTargetFrame; } set { hyperlinkClickTargetFrame = value; } }
		public string HyperlinkClickUrl { get { return hyperlinkClickUrl; } set { hyperlinkClickUrl = value; } }
		public bool HyperlinkClickIsExternal { get { return GetBooleanVal(MaskHyperlinkClickIsExternal); } set { SetBooleanVal(MaskHyperlinkClickIsExternal, value); } }
		public bool IsPublished { get { return GetBooleanVal(MaskIsPublished); } set { SetBooleanVal(MaskIsPublished, value); } }
		public string Macro { get { return macro; } set { macro = value; } }
		#endregion
		#region Packing logic
		/// <summary>
		/// Sets the masked bit with OR, or clears it with AND of the inverted mask, leaving every
		/// other bit as it was.
		/// </summary>
		void SetBooleanVal(uint mask, bool bitVal) {
			if (bitVal)
				packedValues = packedValues | mask;
			else
				packedValues = packedValues & ~mask;
		}
		bool GetBooleanVal(uint mask) {
			return ((packedValues & mask) != 0);
		}
		#endregion
		#region ICloneable<DrawingObjectInfo> Members
		public DrawingObjectInfo Clone() {
			DrawingObjectInfo result = new DrawingObjectInfo();
			result.CopyFrom(this);
			return result;
		}
		#endregion
		#region ISupportsCopyFrom<DrawingObjectInfo> Members
		/// <summary>
		/// Throws through Guard for a null source. Copies the flag word and all six string
		/// references, after which the two instances compare equal.
		/// </summary>
		public void CopyFrom(DrawingObjectInfo value) {
			Guard.ArgumentNotNull(value, "DrawingObjectInfo");
			packedValues = value.packedValues;
			macro = value.macro;
			title = value.title;
			description = value.description;
			hyperlinkClickTooltip = value.hyperlinkClickTooltip;
			hyperlinkClickTargetFrame = value.hyperlinkClickTargetFrame;
			hyperlinkClickUrl = value.hyperlinkClickUrl;
		}
		#endregion
		#region ISupportsSizeOf implementation
		public int SizeOf() {
			return DXMarshal.SizeOf(this.GetType());
		}
		#endregion
		/// <summary>
		/// The string == operator compares ordinally and treats two nulls as equal, but a null and
		/// an empty string differ.
		/// </summary>
		public override bool Equals(object obj) {
			DrawingObjectInfo info = obj as DrawingObjectInfo;
			if (info == null)
				return false;
			return packedValues == info.packedValues && macro == info.macro && title == info.title && description == info.description &&
				hyperlinkClickTooltip == info.hyperlinkClickTooltip && hyperlinkClickTargetFrame == info.hyperlinkClickTargetFrame && hyperlinkClickUrl == info.hyperlinkClickUrl;
		}
		/// <summary>
		/// XOR of the flag word and each string hash, with a null string counting as 0, so
		/// instances equal under Equals get equal hashes.
		/// </summary>
		public override int GetHashCode() {
			return (int)packedValues ^ (macro != null ? macro.GetHashCode() : 0) ^ (title != null ? title.GetHashCode() : 0) ^ (description != null ? description.GetHashCode() : 0) ^
				(hyperlinkClickTooltip != null ? hyperlinkClickTooltip.GetHashCode() : 0) ^ (hyperlinkClickTargetFrame != null ? hyperlinkClickTargetFrame.GetHashCode() : 0) ^
				(hyperlinkClickUrl != null ? hyperlinkClickUrl.GetHashCode() : 0);
		}
		/// <summary>
		/// Writes only the four-byte flag word; ReadPackedValues must read it back from the same
		/// position and leaves the string fields as they are.
		/// </summary>
		internal void WritePackedValues(BinaryWriter writer) {
			writer.Write(packedValues);
		}
		internal void ReadPackedValues(BinaryReader reader) {
			this.packedValues = reader.ReadUInt32();
		}
		#region Fields
		string macro;
		string title;
		string description;
		string hyperlinkClickTooltip;
		string hyperlinkClickTargetFrame;
		string hyperlinkClickUrl;
		#endregion
	}
	#endregion
	#region DrawingObjectInfoCache
	public class DrawingObjectInfoCache : UniqueItemsCache<DrawingObjectInfo> {
		public const int DrawingInfoIndex = 0;
		public DrawingObjectInfoCache(IDocumentModelUnitConverter converter) : base(converter) {
		}
		/// <summary>
		/// The default has LocksWithSheet and PrintsWithSheet on and the other flags off. All
		/// strings are empty except Macro, which stays null.
		/// </summary>
		protected override DrawingObjectInfo CreateDefaultItem(IDocumentModelUnitConverter unitConverter) {
			DrawingObjectInfo info = new DrawingObjectInfo();
			info.LocksWithSheet = true;
			info.PrintsWithSheet = true;
			info.Title = "";
			info.Description = "";
			info.HyperlinkClickTargetFrame = "";
			info.HyperlinkClickTooltip = "";
			info.HyperlinkClickUrl = "";
			return info;
		}
	}
	#endregion
	#region DrawingObjectBatchInitHelper
	public class DrawingObjectBatchInitHelper : MultiIndexBatchUpdateHelper {
		public DrawingObjectBatchInitHelper(IBatchInitHandler handler)
			: base(new BatchInitAdapter(handler)) {
		}
		#region Properties
		/// <summary>
		/// Casts back to the adapter created in the constructor to reach the handler passed in.
		/// </summary>
		public IBatchInitHandler BatchInitHandler { get { return ((BatchInitAdapter)BatchUpdateHandler).BatchInitHandler; } }
		#endregion
	}
	#endregion
}
