using OxyPlot;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// OxyPlot's area series whose fill is drawn at FillOpacity (0..1) of its colour.
    /// </summary>
    public class AreaSeries : OxyPlot.Series.AreaSeries
    {
        public double FillOpacity { get; set; } = 1;

        public override void Render(IRenderContext rc)
        {
            var fill = Fill;
            var actual = ActualFill;
            Fill = OxyColor.FromAColor((byte)(actual.A * FillOpacity), actual);
            base.Render(rc);
            Fill = fill;
        }
    }
}
