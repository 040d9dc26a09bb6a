// Stand-in for DevExpress.Data (DevExpress.Export.Xl cell format enums), written from the callers in 004.
namespace DevExpress.Export.Xl {
	public enum XlHorizontalAlignment { General, Left, Center, Right, Fill, Justify, CenterContinuous, Distributed }
	public enum XlVerticalAlignment { Top, Center, Bottom, Justify, Distributed }
	public enum XlBorderLineStyle { None, Thin }
}
