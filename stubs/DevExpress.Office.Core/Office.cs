// Stand-in for DevExpress.Office.Core (model unit converters, item caches, batch update helpers), written from the
// callers in 004. Model units are twips (1/1440 inch); text rotation model units are 1/60000 degree.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Office {
	/// <summary>The unit a workbook's sizes are given in.</summary>
	public enum DocumentUnit { Document, Inch, Millimeter, Centimeter, Point }

	public interface IDocumentModelUnitConverter {
	}

	public class DocumentModelUnitConverter : IDocumentModelUnitConverter {
		public int ModelUnitsToHundredthsOfInch(int value) {
			return (int)Math.Round(value * 100.0 / 1440);
		}
		public int ModelUnitsToDegree(int value) {
			return value / 60000;
		}
	}

	/// <summary>Model units (twips) to document layout units (1/300 inch).</summary>
	public class DocumentModelUnitToLayoutUnitConverter {
		public float ToLayoutUnits(float value) {
			return value * 300f / 1440f;
		}
		public SizeF ToLayoutUnits(SizeF value) {
			return new SizeF(ToLayoutUnits(value.Width), ToLayoutUnits(value.Height));
		}
	}

	public interface ICloneable<T> {
		T Clone();
	}

	public interface ISupportsCopyFrom<T> {
		void CopyFrom(T value);
	}

	public interface ISupportsSizeOf {
		int SizeOf();
	}

	/// <summary>Distinct items, the default one first.</summary>
	public abstract class UniqueItemsCache<T> {
		readonly List<T> items = new List<T>();
		protected UniqueItemsCache(IDocumentModelUnitConverter unitConverter) {
			items.Add(CreateDefaultItem(unitConverter));
		}
		public T this[int index] { get { return items[index]; } }
		protected abstract T CreateDefaultItem(IDocumentModelUnitConverter unitConverter);
	}

	public interface IBatchUpdateHandler {
	}

	public interface IBatchInitHandler {
	}

	public class BatchInitAdapter : IBatchUpdateHandler {
		public BatchInitAdapter(IBatchInitHandler batchInitHandler) {
			BatchInitHandler = batchInitHandler;
		}
		public IBatchInitHandler BatchInitHandler { get; private set; }
	}

	public class MultiIndexBatchUpdateHelper {
		public MultiIndexBatchUpdateHelper(IBatchUpdateHandler batchUpdateHandler) {
			BatchUpdateHandler = batchUpdateHandler;
		}
		public IBatchUpdateHandler BatchUpdateHandler { get; private set; }
	}
}

namespace DevExpress.Office.Model {
	public abstract class DocumentModelBase<TFormat> {
		/// <summary>The DPI model sizes are measured at.</summary>
		public static float Dpi { get { return 96f; } }
	}
}

namespace DevExpress.Office.Utils {
	public static class Units {
		public static Size TwipsToHundredthsOfInch(Size value) {
			return new Size((int)Math.Round(value.Width * 100.0 / 1440), (int)Math.Round(value.Height * 100.0 / 1440));
		}
		/// <summary>Document units are 1/300 inch.</summary>
		public static int DocumentsToHundredthsOfInch(int value) {
			return (int)Math.Round(value / 3.0);
		}
		public static Size DocumentsToHundredthsOfInch(Size value) {
			return new Size(DocumentsToHundredthsOfInch(value.Width), DocumentsToHundredthsOfInch(value.Height));
		}
	}

	public static class RotatedTextUtils {
		public static bool IsRotated(int rotation) {
			return rotation != 0;
		}
		/// <summary>The box a text of the given size takes when turned by the angle (degrees).</summary>
		public static Size ApplyRotationRelativeHorizon(Size size, int rotation) {
			double angle = rotation * Math.PI / 180;
			double cos = Math.Abs(Math.Cos(angle));
			double sin = Math.Abs(Math.Sin(angle));
			return new Size((int)Math.Round(size.Width * cos + size.Height * sin), (int)Math.Round(size.Width * sin + size.Height * cos));
		}
	}
}

namespace DevExpress.Office.Mvvm {
	public abstract class ViewModelBase : System.ComponentModel.INotifyPropertyChanged {
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void RaisePropertyChanged(string name) {
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
	}
}
