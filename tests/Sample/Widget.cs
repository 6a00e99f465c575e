/*
 * Sample API whose members the help tests look up.
 */
namespace DevExpress.Sample {
    public class Widget {
        public Widget() {
        }
        public void Resize(int width, string unit) {
        }
    }

    public enum WidgetKind {
        Plain,
        Framed
    }
}
