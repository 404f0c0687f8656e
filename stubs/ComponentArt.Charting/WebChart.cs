// Stand-in for the charting component's web chart (ComponentArt.Charting), a renderer: it renders
// its titles and the x and y values it is given as plain HTML (a table), not as a picture.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Charting
{
    public enum TitlePosition
    {
        Top,
        Bottom,
        Left,
        Right
    }

    public class ChartTitle
    {
        public ChartTitle(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public Font Font { get; set; }

        public TitlePosition Position { get; set; }
    }

    public class Axis
    {
        public double Scale { get; set; }

        public double CoordinateStep { get; set; }
    }

    public class CoordinateSystem
    {
        private readonly Axis m_yAxis = new Axis();

        public Axis YAxis
        {
            get { return m_yAxis; }
        }
    }

    public class WebChart : WebControl
    {
        private readonly List<ChartTitle> m_titles = new List<ChartTitle>();
        private readonly CoordinateSystem m_coordinateSystem = new CoordinateSystem();
        private readonly Dictionary<string, IList> m_values = new Dictionary<string, IList>();

        public List<ChartTitle> Titles
        {
            get { return m_titles; }
        }

        public CoordinateSystem CoordinateSystem
        {
            get { return m_coordinateSystem; }
        }

        /// <summary>Gives the named series ("x", "y") its values.</summary>
        public void DefineValue(string name, IList values)
        {
            m_values[name] = values;
        }

        /// <summary>
        /// Writes the titles and each series as plain HTML, one table row per series, instead of
        /// drawing a chart picture as ComponentArt's WebChart does; title fonts, axis scale and
        /// step are stored but never rendered.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div class=\"chart\" id=\"" + ClientID + "\">");
            foreach (ChartTitle title in m_titles)
                writer.Write("<div class=\"title " + title.Position.ToString().ToLowerInvariant() + "\">" + HttpUtility.HtmlEncode(title.Text) + "</div>");
            writer.Write("<table>");
            foreach (KeyValuePair<string, IList> series in m_values)
                writer.Write("<tr><th>" + HttpUtility.HtmlEncode(series.Key) + "</th>" + string.Concat(series.Value.Cast<object>().Select(v => "<td>" + HttpUtility.HtmlEncode(v) + "</td>")) + "</tr>");
            writer.Write("</table></div>");
        }
    }
}
