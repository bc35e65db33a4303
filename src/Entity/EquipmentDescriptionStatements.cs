/*
 * Reads the description of one device block into cached fields from three sources: an attribute of
 * the block reference, XData attached to the reference itself, and XData attached to its dynamic
 * block definition. As in the cable loop wrapper, each setter ignores the assigned value and
 * performs the read, and the constructor triggers all reads once through InitializeClass. The
 * supplied transaction must stay open during construction, since the attribute helper and the
 * definition lookups go through it. NumberPanel is derived from UGOReduction and is only correct
 * when that value is read first.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание устройство пса
    /// </summary>
    public class EquipmentDescriptionStatements
    {
        /// <summary>
        /// Ссылка на блок
        /// </summary>
        private BlockReference BlockRef { get; set; }
        /// <summary>
        /// Транзакция
        /// </summary>
        private Transaction tr { get; set; }

        /// <summary>
        /// Конструктор классов
        /// </summary>
        /// <param name="_BlockRef"></param>
        /// <param name="_tr"></param>
        /// <param name="_VisibilityName"></param>
        public EquipmentDescriptionStatements(BlockReference _BlockRef, Transaction _tr, string _VisibilityName)
        {
            // BlockRef and tr must both be set before InitializeClass, because the setters read
            // through them.
            BlockRef = _BlockRef;
            tr = _tr;
            // VisibilityName is only stored; none of the reads in this class use it.
            VisibilityName = _VisibilityName;

            // Running the reads here means a constructed object already holds every value; nothing
            // is read lazily later.
            InitializeClass();
        }

        #region Связанные с блоком

        /// <summary>
        /// Наименование параметра состояния блока
        /// </summary>
        public string VisibilityName { get; set; }

        /// <summary>
        /// Обозначение прибора
        /// </summary>
        private string _UGOReduction;

        /// <summary>
        /// Номер панели установки
        /// </summary>
        private int? _NumberPanel { get; set; }
        /// <summary>
        /// Номер панели установки (автоматический)
        /// </summary>
        public int? NumberPanel
        {
            get => _NumberPanel;
            set
            {
                // Takes the first run of digits in the device designation, so "AB12-3" gives 12.
                // Regex.Matches throws on null input, so UGOReduction must already be read and
                // non-null.
                MatchCollection matchNumbers = Regex.Matches(_UGOReduction, @"\d+"); //получение цифр из строк string

                // A count of 0 covers both an empty designation and one with no digits; in either
                // case the field stays null.
                if (matchNumbers.Count > 0)
                {
                    // The TryParse result is ignored: a digit run too long for int, such as
                    // "99999999999", yields 0, and 0 is stored.
                    int.TryParse(matchNumbers[0].Value, out int number);
                    _NumberPanel = number;
                }
            }
        }
        /// <summary>
        /// Обозначение прибора
        /// </summary>
        public string UGOReduction
        {
            get => _UGOReduction;
            // The value is discarded; the designation comes from the block attribute tagged
            // UGOREDUCTION, read through the stored transaction.
            set => this._UGOReduction = AutoCAD_API.GetValueAttribute("UGOREDUCTION", tr, BlockRef);
        }

        /// <summary>
        /// Номер кольца
        /// </summary>
        private string _LoopNumber;
        /// <summary>
        /// Номер кольца
        /// </summary>
        public string LoopNumber
        {
            get { return _LoopNumber; }
            set
            {
                // These per-insert values live in XData on the block reference itself, so each
                // placed device has its own copy; missing XData leaves the field null.
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVloopnumber");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _LoopNumber = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Номер в шлейфе
        /// </summary>
        private int? _NumberinLoop;
        /// <summary>
        /// Номер в шлейфе
        /// </summary>
        public int? NumberinLoop
        {
            get { return _NumberinLoop; }
            set
            {
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVnumberinloop");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            // Non-numeric text still produces a value: "7" gives 7 but "abc" or
                            // "3.0" gives 0, so the field is null only when no string entry
                            // exists. Leading and trailing spaces are accepted by the parse.
                            int.TryParse(item.Value.ToString(), out int number);
                            _NumberinLoop = number;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Номер сегмента монтажа
        /// </summary>
        private int? _NumberSegmentInstallation;
        /// <summary>
        /// Номер сегмента монтажа
        /// </summary>
        public int? NumberSegmentInstallation
        {
            get { return _NumberSegmentInstallation; }
            set
            {
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVnumbersegmentinstallation");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            // The installation segment number follows the same rules as
                            // NumberinLoop: a failed parse gives 0, and absent XData gives null.
                            int.TryParse(item.Value.ToString(), out int number);
                            _NumberSegmentInstallation = number;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Точка пересечения
        /// </summary>
        private Point3d? _IntersectionPoint;
        /// <summary>
        /// Точка пересечения
        /// </summary>
        public Point3d? IntersectionPoint
        {
            get { return _IntersectionPoint; }
            set
            {
                // Only the last string entry that contains the separator determines the point;
                // earlier ones are overwritten.
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVintersectionpoint");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            // The text is expected as "x;y", so "10.5;20" gives (10.5, 20, 0); Z
                            // is always 0. Text without the separator leaves the point unset.
                            string[] arrStr = item.Value.ToString().Split(';');
                            if (arrStr.Length > 1)
                            {
                                // double.TryParse without a format provider uses the current
                                // culture, so "10.5" parses only where the period is the decimal
                                // separator; a part that fails becomes 0.
                                double.TryParse(arrStr[0], out double x);
                                double.TryParse(arrStr[1], out double y);
                                _IntersectionPoint = new Point3d(x, y, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Направление нумерации шлейфа
        /// </summary>
        private int? _NumberingOrderBy;
        /// <summary>
        /// Направление нумерации шлейфа
        /// </summary>
        public int? NumberingOrderBy
        {
            get { return _NumberingOrderBy; }
            set
            {
                // The numbering direction is stored only as the parsed integer; this class does
                // not interpret what each number means.
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVnumberingordeby");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            int.TryParse(item.Value.ToString(), out int number);
                            _NumberingOrderBy = number;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Количество шлейфов
        /// </summary>
        private int? _NumberOfLoops;
        /// <summary>
        /// Количество шлейфов
        /// </summary>
        public int? NumberOfLoops
        {
            get { return _NumberOfLoops; }
            set
            {
                // Same parse as above: an unparsable count becomes 0, and a missing one stays
                // null.
                ResultBuffer rb = BlockRef.GetXDataForApplication("ITVnumberofloops");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            int.TryParse(item.Value.ToString(), out int number);
                            _NumberOfLoops = number;
                        }
                    }
                }
            }
        }

        #endregion

        #region Не связанные непосредственно с блоком

        /// <summary>
        /// Маркировка изделия
        /// </summary>
        private string _Mark;
        /// <summary>
        /// Маркировка изделия
        /// </summary>
        public string Mark
        {
            get { return _Mark; }
            set
            {
                // Unlike the region above, this data is read from the dynamic block definition, so
                // every insert of the same block reports the same mark. The definition is opened
                // through the stored transaction, which must still be active.
                DBObject obj = tr.GetObject(BlockRef.DynamicBlockTableRecord, OpenMode.ForWrite);
                ResultBuffer rb = obj.GetXDataForApplication("ITVmark");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _Mark = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Изготовитель
        /// </summary>
        private string _Manufactured;
        /// <summary>
        /// Изготовитель
        /// </summary>
        public string Manufactured
        {
            get => _Manufactured;
            set
            {
                DBObject obj = tr.GetObject(BlockRef.DynamicBlockTableRecord, OpenMode.ForWrite);
                ResultBuffer rb = obj.GetXDataForApplication("ITVmanufactured");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _Manufactured = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Функция системы
        /// </summary>
        private string _Feature;
        /// <summary>
        /// Функция системы
        /// </summary>
        public string Feature
        {
            get { return _Feature; }
            set
            {
                DBObject obj = tr.GetObject(BlockRef.DynamicBlockTableRecord, OpenMode.ForWrite);
                // The system function is taken from the definition in the same way as Mark; an
                // absent XData record leaves it null.
                ResultBuffer rb = obj.GetXDataForApplication("ITVfeature");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _Feature = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Код Еn
        /// </summary>
        private string _Eqcode;
        /// <summary>
        /// Код Еn
        /// </summary>
        public string Eqcode
        {
            get { return _Eqcode; }
            set
            {
                DBObject obj = tr.GetObject(BlockRef.DynamicBlockTableRecord, OpenMode.ForWrite);
                ResultBuffer rb = obj.GetXDataForApplication("ITVeqcode");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _Eqcode = item.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Синоним блока
        /// </summary>
        private string _NameBlock;
        /// <summary>
        /// Синоним блока
        /// </summary>
        public string NameBlock
        {
            get { return _NameBlock; }
            set
            {
                DBObject obj = tr.GetObject(BlockRef.DynamicBlockTableRecord, OpenMode.ForWrite);
                // The block synonym is taken from XData under AcDbDynamicBlockTrueName on the
                // definition; if the definition has none, NameBlock stays null.
                ResultBuffer rb = obj.GetXDataForApplication("AcDbDynamicBlockTrueName");
                if (rb != null)
                {
                    foreach (TypedValue item in rb)
                    {
                        if (item.TypeCode == 1000)
                        {
                            _NameBlock = item.Value.ToString();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Инициализация классами
        /// </summary>
        public void InitializeClass()
        {
            // Each assignment only triggers a read; the null values are discarded.
            LoopNumber = null;
            // Mark, Manufactured, Feature, Eqcode and NameBlock each look up the definition
            // separately through the transaction.
            Mark = null;
            Manufactured = null;
            Feature = null;
            Eqcode = null;
            NameBlock = null;
            NumberingOrderBy = null;
            NumberinLoop = null;
            NumberSegmentInstallation = null;
            IntersectionPoint = null;
            // UGOReduction has to be read before NumberPanel below, which parses digits out of it;
            // if the two were swapped, the NumberPanel setter would find a null designation.
            UGOReduction = null;
            NumberOfLoops = null;
            NumberPanel = null;
        }
    }
}
