using System.Runtime.CompilerServices;
using Minions.Classes;

namespace MinionsEdit.Classes {
    [IgnoreNamespace]
    public class MiModifier {
        readonly Minion _mm;
        readonly double _ratioX;
        readonly double _ratioY;
        public MiModifier(Minion mm) {
            _mm = mm;
            // The ratios are fixed here, so later snags scale by the item's state at construction.
            // For example, stored width 20 over rendered width 40 gives 0.5.
            _ratioX = _mm.Data.dim.width / _mm.Element.GetWidth();
            _ratioY = _mm.Data.dim.height / _mm.Element.GetHeight();
        }

        public void SnagLivePosition() {
            Pos pos = (Pos)_mm.Element.Position();
            // Only relative items store scaled coordinates; absolute items keep the rendered
            // pixels unchanged.
            if (_mm.Data.relative) {
                pos.Top *= _ratioY;
                pos.Left *= _ratioX;
            }
            // Stored through Pos.Clone rather than as the jQuery position object itself.
            _mm.Data.pos = Pos.Clone(pos);
        }
    }
}
