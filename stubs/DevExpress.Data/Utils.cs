// Stand-in for DevExpress.Data (DevExpress.Utils), written from the callers in 004.
namespace DevExpress.Utils {
}
