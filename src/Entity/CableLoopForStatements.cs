/*
 * Wraps one polyline of a cable loop and copies values out of it into cached fields: its length,
 * its straight segments and several strings stored as XData under separate registered application
 * names. Every property setter ignores the assigned value and reads from the polyline instead, so
 * assigning anything, even null, means "re-read now". The constructor calls InitializeClass, which
 * runs each setter once; the getters then return what was read at that moment and do not follow
 * later edits to the polyline. ActualLength is the only plain property and is never filled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;

namespace syvavel.Entity
{
    /// <summary>
    /// Класс описания линии кольца
    /// </summary>
    public class CableLoopForStatements
    {
        /// <summary>
        /// Ссылка на полилинию (самой линии)
        /// </summary>
        private Polyline PolylineModel;

        /// <summary>
        /// Длина полилинии
        /// </summary>
        private double _Length;
        
        /// <summary>
        /// Номер кольца
        /// </summary>
        private string _LoopNumber;

        /// <summary>
        /// Номер панели установки
        /// </summary>
        private string _PanelNumber;

        /// <summary>
        /// Список отрезков кольца
        /// </summary>
        private List<LineSegment> _LinesSegmentLoop;

        /// <summary>
        /// Заголовок кабельной линии
        /// </summary>
        private string _TitleCable;

        /// <summary>
        /// Маркировка кабельной линии
        /// </summary>
        private string _MarkCable;

        /// <summary>
        /// Количество жил
        /// </summary>
        private string _NumberOfCoresCable;

        /// <summary>
        /// Площадь сечения жил
        /// </summary>
        private string _ConductorareaCable;

        /// <summary>
        /// Вид кабеля
        /// </summary>
        private string _ManufacturerCable;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="_polylineModel">Ссылка на полилинию (самой линии)</param>
        public CableLoopForStatements(Polyline _polylineModel)
        {
            // Must be stored before InitializeClass runs, since each setter dereferences it; a
            // null polyline makes the first setter throw.
            PolylineModel = _polylineModel;
            InitializeClass();
        }

        /// <summary>
        /// Длина полилинии
        /// </summary>
        public double Length
        {
            get { return _Length; }
            // The value is discarded: Length = 0 stores the polyline's own length, for example
            // 125.4 for a polyline of that length, not zero.
            set { _Length = PolylineModel.Length; }
        }
        /// <summary>
        /// Фактическая длина полилинии
        /// </summary>
        public double ActualLength { get; set; }

        /// <summary>
        /// Номер кольца
        /// </summary>
        public string LoopNumber
        {
            get { return _LoopNumber; }
            set
            {
                // Returns null when the polyline carries no XData for this application, in which
                // case the cached value is left as it was, null after construction.
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVloopnumber");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        // DXF group code 1000 marks an ASCII string in XData, so the leading 1001
                        // entry holding the application name is skipped. If several strings are
                        // present, the last one wins.
                        if (item.TypeCode == 1000)
                        {
                            _LoopNumber = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Номер панели установки
        /// </summary>
        public string PanelNumber
        {
            get { return _PanelNumber; }
            set
            {
                // Same lookup as LoopNumber, under the panel number application name; missing
                // XData leaves the field null.
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVpanelnumber");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _PanelNumber = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Список отрезков кольца
        /// </summary>
        public List<LineSegment> LinesSegmentLoop
        {
            get { return _LinesSegmentLoop; }
            set
            {
                List<LineSegment> ListLines = new List<LineSegment>();
                // Segments join consecutive vertices, so a polyline with 4 vertices gives segments
                // 0, 1 and 2; the segment that closes a closed polyline back to vertex 0 is not
                // included.
                for (int i = 0; i < PolylineModel.NumberOfVertices - 1; i++)
                {
                    var seg = PolylineModel.GetLineSegmentAt(i);
                    // Each entry keeps a straight Line between the segment's ends, the segment
                    // type reported by the polyline, a per-segment polyline from
                    // AutoCAD_API.GetPolyline and the vertex index as its number.
                    ListLines.Add(new LineSegment()
                    {
                        line = new Line(seg.StartPoint, seg.EndPoint),
                        segmentType = PolylineModel.GetSegmentType(i),
                        polyline = AutoCAD_API.GetPolyline(PolylineModel, i),
                        segmentNumber = i
                    });

                }
                // With fewer than two vertices the loop adds nothing, and the field stays null
                // rather than becoming an empty list, so callers have to check for null.
                if (ListLines.Any())
                {
                    // A new list replaces the old one, so running the setter again does not append
                    // duplicate segments.
                    _LinesSegmentLoop = new List<LineSegment>();
                    _LinesSegmentLoop.AddRange(ListLines);
                }
            }
        }

        /// <summary>
        /// Заголовок кабельной линии
        /// </summary>
        public string TitleCable
        {
            get { return _TitleCable; }
            set
            {
                // The cable title, like the other cable strings below, is read as text from its
                // own application's XData; nothing is parsed or checked.
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVtitlecable");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _TitleCable = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Маркировка кабельной линии
        /// </summary>
        public string MarkCable
        {
            get { return _MarkCable; }
            set
            {
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVmarkcable");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _MarkCable = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Количество жил
        /// </summary>
        public string NumberOfCoresCable
        {
            get
            {
                return _NumberOfCoresCable;
            }
            set
            {
                // The core count is kept as the raw XData text, for example "4", and is not
                // converted to a number.
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVnumberofcorescable");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _NumberOfCoresCable = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Площадь сечения жил
        /// </summary>
        public string ConductorareaCable
        {
            get
            {
                return _ConductorareaCable;
            }
            set
            {
                // The conductor area stays text too, so a value such as "1.5" is not interpreted
                // under any culture.
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVconductorareacable");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _ConductorareaCable = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Вид кабеля
        /// </summary>
        public string ManufacturerCable
        {
            get
            {
                return _ManufacturerCable;
            }
            set
            {
                ResultBuffer rb = PolylineModel.GetXDataForApplication("ITVmanufacturercable");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _ManufacturerCable = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Инициализация классами
        /// </summary>
        public void InitializeClass()
        {
            // Each assignment only triggers its setter; the values given are never stored. Order
            // does not matter here, because no setter depends on another's result.
            Length = 0;
            LoopNumber = null;
            PanelNumber = null;
            // Assigning null builds the segment list from the polyline's vertices.
            LinesSegmentLoop = null;

            TitleCable = null;
            MarkCable = null;
            NumberOfCoresCable = null;
            ConductorareaCable = null;
            ManufacturerCable = null;
        }
    }
}
