/*
 * Keeps one process-wide MapStyleSheet that accumulates custom marker styles. A lazily created
 * singleton holds customStyleSheet. AddStyleSheetColor combines one extra style into it for each
 * color it has not seen before. CreateDefaultStyleSheet rebuilds it from a given default style,
 * whatever has accumulated so far, and fixed home and selectedMarker entries. The private nested
 * classes give the JSON shape that is serialized to build each per-color style, and callers read
 * the result through CurrentStyleSheet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Windows.UI;
using Windows.UI.Xaml.Controls.Maps;

namespace EVDERIA.Maps
{
    internal sealed class StyleSheet
    {
        /// <summary>
        /// Property names are lowercase because JsonSerializer writes them unchanged by default, so
        /// they become the JSON keys.
        /// </summary>
        class StyleSheetJson
        {
            public string version { get; set; }
            public Extensions extensions { get; set; }
        }

        class Extensions
        {
            public Dictionary<string, IconProperties> cytatro { get; set; }
        }

        class IconProperties
        {
            public string parent {get; set;}
            public string fillColor {get; set;}
            public string labelColor { get; set; }
            public bool labelVisible { get; set; }
        }

        private static StyleSheet instance = null;
        private static readonly object padlock = new object();
        private MapStyleSheet customStyleSheet;
        public MapStyleSheet CurrentStyleSheet => customStyleSheet;
        /// <summary>
        /// Records the colors already turned into styles, so each color is combined into the sheet
        /// only once.
        /// </summary>
        private HashSet<string> availableColors = new HashSet<string>();

        StyleSheet() { }

        public static StyleSheet Instance
        {
            get
            {
                // Locking around the check and the creation means concurrent first reads get a
                // single instance; the other members take no lock.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new StyleSheet();
                    }
                    return instance;
                }
            }
        }

        public void AddStyleSheetColor(string convertedColor)
        {
            List<MapStyleSheet> sheets = new List<MapStyleSheet>();
            // A repeated color leaves sheets empty, and the existing combined sheet is then kept
            // without being rebuilt.
            if (!availableColors.Contains(convertedColor))
            {
                availableColors.Add(convertedColor);
                MapStyleSheet markerStyleSheet = CreateStyleSheet(convertedColor);
                if (customStyleSheet != null)
                {
                    // The existing sheet is included so that the styles added earlier remain in
                    // the new combination.
                    sheets.Add(customStyleSheet);
                }
                sheets.Add(markerStyleSheet);
            }
            if (sheets.Count > 0)
            {
                // For example, adding #FF0000 and then #00FF00 gives the red sheet first, then a
                // combination of that sheet with the green style.
                customStyleSheet = MapStyleSheet.Combine(sheets);
            }
        }

        public void CreateDefaultStyleSheet(MapStyleSheet defaultStyle)
        {
            List<MapStyleSheet> sheets = new List<MapStyleSheet>();
            // Order of combination is the default style, then the accumulated custom styles, then
            // the fixed home entries.
            sheets.Add(defaultStyle);
            if (customStyleSheet != null)
            {
                sheets.Add(customStyleSheet);
            }

            string homeStylesheetString = @"{""version"": ""1.*"",
                            ""extensions"":{
                                ""cytatro"":{
                                    ""home"":{
                                        ""parent"": ""userPoint"",
                                        ""fillColor"": ""#FFFFFF"",
                                        ""strokeColor"": ""#000000"",
                                        ""iconColor"": ""#0b5394"",
                                        ""strokeWidthScale"": 1.1
                                    },
                                    ""selectedMarker"": {
                                        ""parent"": ""userPoint"",
                                        ""shadowColor"": ""#FFFFFF""
                                    }
                                }
                            }
                        }";

            MapStyleSheet homeStyleSheet = MapStyleSheet.ParseFromJson(homeStylesheetString);
            sheets.Add(homeStyleSheet);

            customStyleSheet = MapStyleSheet.Combine(sheets);
        }

        MapStyleSheet CreateStyleSheet(string color)
        {
            // Uppercasing makes the key and the fill value match, so "#ff0000" becomes an entry
            // keyed "#FF0000" with fillColor "#FF0000".
            color = color.ToUpper();

            StyleSheetJson stylesheet = new StyleSheetJson
            {
                version = "1.*",
                extensions = new Extensions
                {
                    cytatro = new Dictionary<string, IconProperties>()
                    {
                        [color] = new IconProperties
                        {
                            parent = "userPoint",
                            labelVisible = true,
                            fillColor = color
                        }
                    }
                }
            };

            // labelColor is never assigned, so the serializer writes it as null alongside the
            // other fields.
            string json = JsonSerializer.Serialize(stylesheet);

            return MapStyleSheet.ParseFromJson(json);
        }
    }
}
