/*
 * Holds 34 numbered slots of values, each made of a string, an int, a nullable DateTime and a
 * bool, in a form that XmlSerializer can save and load and that WPF bindings can watch. Every
 * value lives in a public field. A public property over each field is the path that also raises
 * PropertyChanged, so code that writes a field directly changes the data without telling anyone.
 * The constructor looks up the running App once. copie builds a detached duplicate by copying all
 * 136 data fields into a fresh instance made through that same constructor.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;


namespace QuaviZo.sources
{
    public class myXMLData : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlIgnore keeps this reference out of the serialized XML, so saved files hold only slot
        /// values. On an instance rebuilt from XML, this field is set by the parameterless
        /// constructor, not read from the file. It is public, so other code can also overwrite it.
        /// </summary>
        [XmlIgnore]
        public App myApp;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances on load, and
        /// copie calls this same constructor. Every instance made either way therefore looks up the
        /// current application when it is created.
        /// </summary>
        public myXMLData()
        {
            // The as cast gives null instead of throwing when Application.Current is null or is
            // not of type App, so any code reading myApp must be ready for null.
            myApp = Application.Current as App;
        }


        /// <summary>
        /// Returns a new instance whose 136 data fields equal this one's. Strings are immutable and
        /// the other field types are value types, so editing the copy never alters the original.
        /// Assignments go to the fields, not the properties, so no PropertyChanged fires on either
        /// object. Handlers attached to this instance are not carried over, and myApp comes from
        /// the constructor rather than from this object.
        /// </summary>
        public myXMLData copie()
        {
            // Building the copy through the constructor gives it an empty PropertyChanged event
            // and its own myApp lookup. Nothing of the source object's event wiring is copied.
            myXMLData myo = new myXMLData();
            // A field left out of this list would keep its initializer default ("", 0, null or
            // false) in the copy instead of the source value. This list must stay in step with the
            // field declarations below.
            myo.name1 = this.name1;
            myo.nameI1 = this.nameI1;
            myo.date1 = this.date1;
            myo.nameb1 = this.nameb1;
            myo.name2 = this.name2;
            myo.nameI2 = this.nameI2;
            myo.date2 = this.date2;
            myo.nameb2 = this.nameb2;
            myo.name3 = this.name3;
            myo.nameI3 = this.nameI3;
            myo.date3 = this.date3;
            myo.nameb3 = this.nameb3;
            myo.name4 = this.name4;
            myo.nameI4 = this.nameI4;
            myo.date4 = this.date4;
            myo.nameb4 = this.nameb4;
            myo.name5 = this.name5;
            myo.nameI5 = this.nameI5;
            myo.date5 = this.date5;
            // From slot 5 on, each group here copies only name, nameI and date; nameb5 to nameb34
            // are copied in a separate run at the end. For example, slot 12 gets name12, nameI12
            // and date12 in this block and nameb12 in the trailing block.
            myo.name6 = this.name6;
            myo.nameI6 = this.nameI6;
            myo.date6 = this.date6;
            myo.name7 = this.name7;
            myo.nameI7 = this.nameI7;
            myo.date7 = this.date7;
            myo.name8 = this.name8;
            myo.nameI8 = this.nameI8;
            myo.date8 = this.date8;
            myo.name9 = this.name9;
            myo.nameI9 = this.nameI9;
            myo.date9 = this.date9;
            myo.name10 = this.name10;
            myo.nameI10 = this.nameI10;
            myo.date10 = this.date10;
            myo.name11 = this.name11;
            myo.nameI11 = this.nameI11;
            myo.date11 = this.date11;
            myo.name12 = this.name12;
            myo.nameI12 = this.nameI12;
            myo.date12 = this.date12;
            myo.name13 = this.name13;
            myo.nameI13 = this.nameI13;
            myo.date13 = this.date13;
            myo.name14 = this.name14;
            myo.nameI14 = this.nameI14;
            myo.date14 = this.date14;
            myo.name15 = this.name15;
            myo.nameI15 = this.nameI15;
            myo.date15 = this.date15;
            myo.name16 = this.name16;
            myo.nameI16 = this.nameI16;
            myo.date16 = this.date16;
            myo.name17 = this.name17;
            myo.nameI17 = this.nameI17;
            myo.date17 = this.date17;
            myo.name18 = this.name18;
            myo.nameI18 = this.nameI18;
            myo.date18 = this.date18;
            myo.name19 = this.name19;
            myo.nameI19 = this.nameI19;
            myo.date19 = this.date19;
            myo.name20 = this.name20;
            myo.nameI20 = this.nameI20;
            myo.date20 = this.date20;
            myo.name21 = this.name21;
            myo.nameI21 = this.nameI21;
            myo.date21 = this.date21;
            myo.name22 = this.name22;
            myo.nameI22 = this.nameI22;
            myo.date22 = this.date22;
            myo.name23 = this.name23;
            myo.nameI23 = this.nameI23;
            myo.date23 = this.date23;
            myo.name24 = this.name24;
            myo.nameI24 = this.nameI24;
            myo.date24 = this.date24;
            myo.name25 = this.name25;
            myo.nameI25 = this.nameI25;
            myo.date25 = this.date25;
            myo.name26 = this.name26;
            myo.nameI26 = this.nameI26;
            myo.date26 = this.date26;
            myo.name27 = this.name27;
            myo.nameI27 = this.nameI27;
            myo.date27 = this.date27;
            myo.name28 = this.name28;
            myo.nameI28 = this.nameI28;
            myo.date28 = this.date28;
            myo.name29 = this.name29;
            myo.nameI29 = this.nameI29;
            myo.date29 = this.date29;
            myo.name30 = this.name30;
            myo.nameI30 = this.nameI30;
            myo.date30 = this.date30;
            myo.name31 = this.name31;
            myo.nameI31 = this.nameI31;
            myo.date31 = this.date31;
            myo.name32 = this.name32;
            myo.nameI32 = this.nameI32;
            myo.date32 = this.date32;
            myo.name33 = this.name33;
            myo.nameI33 = this.nameI33;
            myo.date33 = this.date33;
            myo.name34 = this.name34;
            myo.nameI34 = this.nameI34;
            myo.date34 = this.date34;
            // This trailing run copies the bools for slots 5 through 34. Together with the four
            // bools copied in the first groups, it covers all 34 nameb fields.
            myo.nameb5 = this.nameb5;
            myo.nameb6 = this.nameb6;
            myo.nameb7 = this.nameb7;
            myo.nameb8 = this.nameb8;
            myo.nameb9 = this.nameb9;
            myo.nameb10 = this.nameb10;
            myo.nameb11 = this.nameb11;
            myo.nameb12 = this.nameb12;
            myo.nameb13 = this.nameb13;
            myo.nameb14 = this.nameb14;
            myo.nameb15 = this.nameb15;
            myo.nameb16 = this.nameb16;
            myo.nameb17 = this.nameb17;
            myo.nameb18 = this.nameb18;
            myo.nameb19 = this.nameb19;
            myo.nameb20 = this.nameb20;
            myo.nameb21 = this.nameb21;
            myo.nameb22 = this.nameb22;
            myo.nameb23 = this.nameb23;
            myo.nameb24 = this.nameb24;
            myo.nameb25 = this.nameb25;
            myo.nameb26 = this.nameb26;
            myo.nameb27 = this.nameb27;
            myo.nameb28 = this.nameb28;
            myo.nameb29 = this.nameb29;
            myo.nameb30 = this.nameb30;
            myo.nameb31 = this.nameb31;
            myo.nameb32 = this.nameb32;
            myo.nameb33 = this.nameb33;
            myo.nameb34 = this.nameb34;
            // The copy has no handlers on PropertyChanged. A view bound to it gets notifications
            // only after something subscribes to it.
            return myo;
        }

        /// <summary>
        /// Each slot N has four public fields: nameN (string, starts as ""), nameIN (int, starts at
        /// 0), dateN (DateTime?, starts as null) and namebN (bool, starts false). XmlSerializer
        /// writes public fields as well as public read/write properties. Each value can therefore
        /// appear under two member names, for example name1 and Name1, which differ only in case.
        /// Renaming either one changes the element names in saved XML.
        /// </summary>
        public string name1 = "";
        public int nameI1 = 0;
        /// <summary>
        /// Nullable lets a slot hold no date at all. The getter hands null back unchanged, so
        /// consumers must check HasValue before reading Value.
        /// </summary>
        public DateTime? date1 = null;
        public bool nameb1 = false;
        public string name2 = "";
        public int nameI2 = 0;
        public DateTime? date2 = null;
        public bool nameb2 = false;
        public string name3 = "";
        public int nameI3 = 0;
        public DateTime? date3 = null;
        public bool nameb3 = false;
        public string name4 = "";
        public int nameI4 = 0;
        public DateTime? date4 = null;
        public bool nameb4 = false;
        public string name5 = "";
        public int nameI5 = 0;
        public DateTime? date5 = null;
        public bool nameb5 = false;
        public string name6 = "";
        public int nameI6 = 0;
        public DateTime? date6 = null;
        public bool nameb6 = false;
        public string name7 = "";
        public int nameI7 = 0;
        public DateTime? date7 = null;
        public bool nameb7 = false;
        public string name8 = "";
        public int nameI8 = 0;
        public DateTime? date8 = null;
        public bool nameb8 = false;
        public string name9 = "";
        public int nameI9 = 0;
        public DateTime? date9 = null;
        public bool nameb9 = false;
        public string name10 = "";
        public int nameI10 = 0;
        public DateTime? date10 = null;
        public bool nameb10 = false;
        public string name11 = "";
        public int nameI11 = 0;
        public DateTime? date11 = null;
        public bool nameb11 = false;
        public string name12 = "";
        public int nameI12 = 0;
        public DateTime? date12 = null;
        public bool nameb12 = false;
        public string name13 = "";
        public int nameI13 = 0;
        public DateTime? date13 = null;
        public bool nameb13 = false;
        public string name14 = "";
        public int nameI14 = 0;
        public DateTime? date14 = null;
        public bool nameb14 = false;
        public string name15 = "";
        public int nameI15 = 0;
        public DateTime? date15 = null;
        public bool nameb15 = false;
        public string name16 = "";
        public int nameI16 = 0;
        public DateTime? date16 = null;
        public bool nameb16 = false;
        public string name17 = "";
        public int nameI17 = 0;
        public DateTime? date17 = null;
        public bool nameb17 = false;
        public string name18 = "";
        public int nameI18 = 0;
        public DateTime? date18 = null;
        public bool nameb18 = false;
        public string name19 = "";
        public int nameI19 = 0;
        public DateTime? date19 = null;
        public bool nameb19 = false;
        public string name20 = "";
        public int nameI20 = 0;
        public DateTime? date20 = null;
        public bool nameb20 = false;
        public string name21 = "";
        public int nameI21 = 0;
        public DateTime? date21 = null;
        public bool nameb21 = false;
        public string name22 = "";
        public int nameI22 = 0;
        public DateTime? date22 = null;
        public bool nameb22 = false;
        public string name23 = "";
        public int nameI23 = 0;
        public DateTime? date23 = null;
        public bool nameb23 = false;
        public string name24 = "";
        public int nameI24 = 0;
        public DateTime? date24 = null;
        public bool nameb24 = false;
        public string name25 = "";
        public int nameI25 = 0;
        public DateTime? date25 = null;
        public bool nameb25 = false;
        public string name26 = "";
        public int nameI26 = 0;
        public DateTime? date26 = null;
        public bool nameb26 = false;
        public string name27 = "";
        public int nameI27 = 0;
        public DateTime? date27 = null;
        public bool nameb27 = false;
        public string name28 = "";
        public int nameI28 = 0;
        public DateTime? date28 = null;
        public bool nameb28 = false;
        public string name29 = "";
        public int nameI29 = 0;
        public DateTime? date29 = null;
        public bool nameb29 = false;
        public string name30 = "";
        public int nameI30 = 0;
        public DateTime? date30 = null;
        public bool nameb30 = false;
        public string name31 = "";
        public int nameI31 = 0;
        public DateTime? date31 = null;
        public bool nameb31 = false;
        public string name32 = "";
        public int nameI32 = 0;
        public DateTime? date32 = null;
        public bool nameb32 = false;
        public string name33 = "";
        public int nameI33 = 0;
        public DateTime? date33 = null;
        public bool nameb33 = false;
        /// <summary>
        /// Slot 34 is the last. Adding a slot means four fields here, four properties below with
        /// matching literal names in OnPropertyChanged, and four assignments in copie.
        /// </summary>
        public string name34 = "";
        public int nameI34 = 0;
        public DateTime? date34 = null;
        public bool nameb34 = false;

        /// <summary>
        /// Each property reads and writes exactly one field with the same slot number. Its setter
        /// then calls OnPropertyChanged with its own name as a literal string. For example, setting
        /// Name1 to "abc" stores "abc" in name1 and raises PropertyChanged with "Name1", so a
        /// binding on Name1 rereads the text.
        /// </summary>
        public string Name1
        {
            get { return name1; }
            // The field is written before the event is raised, so a handler that reads Name1
            // during the event already sees the new value. The setter raises the event even when
            // the assigned value equals the old one.
            set { name1 = value; OnPropertyChanged("Name1"); }
        }
        /// <summary>
        /// An int cannot be null, so a slot that was never set reads as 0. This property cannot
        /// tell that case apart from a stored 0.
        /// </summary>
        public int NameI1
        {
            get { return nameI1; }
            set { nameI1 = value; OnPropertyChanged("NameI1"); }
        }
        /// <summary>
        /// Null passes through in both directions: assigning null clears the date and still raises
        /// PropertyChanged for "Date1".
        /// </summary>
        public DateTime? Date1
        {
            get { return date1; }
            set { date1 = value; OnPropertyChanged("Date1"); }
        }
        /// <summary>
        /// The property name ends in a capital B, while the field ends in a lowercase b. The string
        /// passed to OnPropertyChanged must use the property spelling "NameB1", because handlers
        /// match property names exactly and case matters.
        /// </summary>
        public Boolean NameB1
        {
            get { return nameb1; }
            set { nameb1 = value; OnPropertyChanged("NameB1"); }
        }

        public string Name2
        {
            get { return name2; }
            set { name2 = value; OnPropertyChanged("Name2"); }
        }
        public int NameI2
        {
            get { return nameI2; }
            set { nameI2 = value; OnPropertyChanged("NameI2"); }
        }
        public DateTime? Date2
        {
            get { return date2; }
            set { date2= value; OnPropertyChanged("Date2"); }
        }
        public Boolean NameB2
        {
            get { return nameb2; }
            set { nameb2 = value; OnPropertyChanged("NameB2"); }
        }

        /// <summary>
        /// Changing Name3 on an instance made by copie raises PropertyChanged on that copy only.
        /// The original's name3 and its listeners are untouched.
        /// </summary>
        public string Name3
        {
            get { return name3; }
            set { name3 = value; OnPropertyChanged("Name3"); }
        }
        public int NameI3
        {
            get { return nameI3; }
            set { nameI3 = value; OnPropertyChanged("NameI3"); }
        }
        public DateTime? Date3
        {
            get { return date3; }
            set { date3 = value; OnPropertyChanged("Date3"); }
        }
        public Boolean NameB3
        {
            get { return nameb3; }
            set { nameb3 = value; OnPropertyChanged("NameB3"); }
        }

        public string Name4
        {
            get { return name4; }
            set { name4 = value; OnPropertyChanged("Name4"); }
        }
        public int NameI4
        {
            get { return nameI4; }
            set { nameI4 = value; OnPropertyChanged("NameI4"); }
        }
        public DateTime? Date4
        {
            get { return date4; }
            set { date4 = value; OnPropertyChanged("Date4"); }
        }
        public Boolean NameB4
        {
            get { return nameb4; }
            set { nameb4 = value; OnPropertyChanged("NameB4"); }
        }

        public string Name5
        {
            get { return name5; }
            set { name5 = value; OnPropertyChanged("Name5"); }
        }
        public int NameI5
        {
            get { return nameI5; }
            set { nameI5 = value; OnPropertyChanged("NameI5"); }
        }
        public DateTime? Date5
        {
            get { return date5; }
            set { date5 = value; OnPropertyChanged("Date5"); }
        }
        /// <summary>
        /// From slot 5 on, copie copies this bool apart from the rest of the slot. The property
        /// itself behaves exactly like NameB1.
        /// </summary>
        public Boolean NameB5
        {
            get { return nameb5; }
            set { nameb5 = value; OnPropertyChanged("NameB5"); }
        }

        public string Name6
        {
            get { return name6; }
            set { name6 = value; OnPropertyChanged("Name6"); }
        }
        public int NameI6
        {
            get { return nameI6; }
            set { nameI6 = value; OnPropertyChanged("NameI6"); }
        }
        public DateTime? Date6
        {
            get { return date6; }
            set { date6 = value; OnPropertyChanged("Date6"); }
        }
        public Boolean NameB6
        {
            get { return nameb6; }
            set { nameb6 = value; OnPropertyChanged("NameB6"); }
        }


        public string Name7
        {
            get { return name7; }
            set { name7 = value; OnPropertyChanged("Name7"); }
        }
        public int NameI7
        {
            get { return nameI7; }
            set { nameI7 = value; OnPropertyChanged("NameI7"); }
        }
        public DateTime? Date7
        {
            get { return date7; }
            set { date7 = value; OnPropertyChanged("Date7"); }
        }
        public Boolean NameB7
        {
            get { return nameb7; }
            set { nameb7 = value; OnPropertyChanged("NameB7"); }
        }

        public string Name8
        {
            get { return name8; }
            set { name8 = value; OnPropertyChanged("Name8"); }
        }
        public int NameI8
        {
            get { return nameI8; }
            set { nameI8 = value; OnPropertyChanged("NameI8"); }
        }
        /// <summary>
        /// Assigning a plain DateTime to Date8 wraps it in a nullable. Code that needs a plain
        /// DateTime must handle null, for instance with GetValueOrDefault, which yields
        /// DateTime.MinValue for an empty slot.
        /// </summary>
        public DateTime? Date8
        {
            get { return date8; }
            set { date8 = value; OnPropertyChanged("Date8"); }
        }
        public Boolean NameB8
        {
            get { return nameb8; }
            set { nameb8 = value; OnPropertyChanged("NameB8"); }
        }
        public string Name9
        {
            get { return name9; }
            set { name9 = value; OnPropertyChanged("Name9"); }
        }
        public int NameI9
        {
            get { return nameI9; }
            set { nameI9 = value; OnPropertyChanged("NameI9"); }
        }
        public DateTime? Date9
        {
            get { return date9; }
            set { date9 = value; OnPropertyChanged("Date9"); }
        }
        public Boolean NameB9
        {
            get { return nameb9; }
            set { nameb9 = value; OnPropertyChanged("NameB9"); }
        }

        /// <summary>
        /// Two-digit slots follow the same pattern, and each literal string must carry the full
        /// number. If this setter passed "Name1", listeners of slot 1 would be told to refresh
        /// while a binding on Name10 stayed stale.
        /// </summary>
        public string Name10
        {
            get { return name10; }
            set { name10 = value; OnPropertyChanged("Name10"); }
        }
        public int NameI10
        {
            get { return nameI10; }
            set { nameI10 = value; OnPropertyChanged("NameI10"); }
        }
        public DateTime? Date10
        {
            get { return date10; }
            set { date10 = value; OnPropertyChanged("Date10"); }
        }
        public Boolean NameB10
        {
            get { return nameb10; }
            set { nameb10 = value; OnPropertyChanged("NameB10"); }
        }

        public string Name11
        {
            get { return name11; }
            set { name11 = value; OnPropertyChanged("Name11"); }
        }
        public int NameI11
        {
            get { return nameI11; }
            set { nameI11 = value; OnPropertyChanged("NameI11"); }
        }
        public DateTime? Date11
        {
            get { return date11; }
            set { date11 = value; OnPropertyChanged("Date11"); }
        }
        public Boolean NameB11
        {
            get { return nameb11; }
            set { nameb11 = value; OnPropertyChanged("NameB11"); }
        }
        public string Name12
        {
            get { return name12; }
            set { name12 = value; OnPropertyChanged("Name12"); }
        }
        public int NameI12
        {
            get { return nameI12; }
            set { nameI12 = value; OnPropertyChanged("NameI12"); }
        }
        public DateTime? Date12
        {
            get { return date12; }
            set { date12 = value; OnPropertyChanged("Date12"); }
        }
        public Boolean NameB12
        {
            get { return nameb12; }
            set { nameb12 = value; OnPropertyChanged("NameB12"); }
        }
        public string Name13
        {
            get { return name13; }
            set { name13 = value; OnPropertyChanged("Name13"); }
        }
        public int NameI13
        {
            get { return nameI13; }
            set { nameI13 = value; OnPropertyChanged("NameI13"); }
        }
        public DateTime? Date13
        {
            get { return date13; }
            set { date13 = value; OnPropertyChanged("Date13"); }
        }
        public Boolean NameB13
        {
            get { return nameb13; }
            set { nameb13 = value; OnPropertyChanged("NameB13"); }
        }
        public string Name14
        {
            get { return name14; }
            set { name14 = value; OnPropertyChanged("Name14"); }
        }
        public int NameI14
        {
            get { return nameI14; }
            set { nameI14 = value; OnPropertyChanged("NameI14"); }
        }
        public DateTime? Date14
        {
            get { return date14; }
            set { date14 = value; OnPropertyChanged("Date14"); }
        }
        public Boolean NameB14
        {
            get { return nameb14; }
            set { nameb14 = value; OnPropertyChanged("NameB14"); }
        }

        public string Name15
        {
            get { return name15; }
            set { name15 = value; OnPropertyChanged("Name15"); }
        }
        public int NameI15
        {
            get { return nameI15; }
            set { nameI15 = value; OnPropertyChanged("NameI15"); }
        }
        public DateTime? Date15
        {
            get { return date15; }
            set { date15 = value; OnPropertyChanged("Date15"); }
        }
        public Boolean NameB15
        {
            get { return nameb15; }
            set { nameb15 = value; OnPropertyChanged("NameB15"); }
        }

        public string Name16
        {
            get { return name16; }
            set { name16 = value; OnPropertyChanged("Name16"); }
        }
        /// <summary>
        /// There is no range check: any int, negative ones included, is stored and announced as
        /// given.
        /// </summary>
        public int NameI16
        {
            get { return nameI16; }
            set { nameI16 = value; OnPropertyChanged("NameI16"); }
        }
        public DateTime? Date16
        {
            get { return date16; }
            set { date16 = value; OnPropertyChanged("Date16"); }
        }
        public Boolean NameB16
        {
            get { return nameb16; }
            set { nameb16 = value; OnPropertyChanged("NameB16"); }
        }

        public string Name17
        {
            get { return name17; }
            set { name17 = value; OnPropertyChanged("Name17"); }
        }
        public int NameI17
        {
            get { return nameI17; }
            set { nameI17 = value; OnPropertyChanged("NameI17"); }
        }
        public DateTime? Date17
        {
            get { return date17; }
            set { date17 = value; OnPropertyChanged("Date17"); }
        }
        public Boolean NameB17
        {
            get { return nameb17; }
            set { nameb17 = value; OnPropertyChanged("NameB17"); }
        }

        public string Name18
        {
            get { return name18; }
            set { name18 = value; OnPropertyChanged("Name18"); }
        }
        public int NameI18
        {
            get { return nameI18; }
            set { nameI18 = value; OnPropertyChanged("NameI18"); }
        }
        public DateTime? Date18
        {
            get { return date18; }
            set { date18 = value; OnPropertyChanged("Date18"); }
        }
        public Boolean NameB18
        {
            get { return nameb18; }
            set { nameb18 = value; OnPropertyChanged("NameB18"); }
        }

        public string Name19
        {
            get { return name19; }
            set { name19 = value; OnPropertyChanged("Name19"); }
        }
        public int NameI19
        {
            get { return nameI19; }
            set { nameI19 = value; OnPropertyChanged("NameI19"); }
        }
        public DateTime? Date19
        {
            get { return date19; }
            set { date19 = value; OnPropertyChanged("Date19"); }
        }
        public Boolean NameB19
        {
            get { return nameb19; }
            set { nameb19 = value; OnPropertyChanged("NameB19"); }
        }

        /// <summary>
        /// A handler on PropertyChanged receives this object as sender and the name "Name20". The
        /// event args carry no value, so the handler must read the new value back through the
        /// property.
        /// </summary>
        public string Name20
        {
            get { return name20; }
            set { name20 = value; OnPropertyChanged("Name20"); }
        }
        public int NameI20
        {
            get { return nameI20; }
            set { nameI20 = value; OnPropertyChanged("NameI20"); }
        }
        public DateTime? Date20
        {
            get { return date20; }
            set { date20 = value; OnPropertyChanged("Date20"); }
        }
        public Boolean NameB20
        {
            get { return nameb20; }
            set { nameb20 = value; OnPropertyChanged("NameB20"); }
        }

        public string Name21
        {
            get { return name21; }
            set { name21 = value; OnPropertyChanged("Name21"); }
        }
        public int NameI21
        {
            get { return nameI21; }
            set { nameI21 = value; OnPropertyChanged("NameI21"); }
        }
        /// <summary>
        /// The date is stored exactly as given, including its time of day and its Kind. Nothing
        /// here strips the time or converts between local time and UTC.
        /// </summary>
        public DateTime? Date21
        {
            get { return date21; }
            set { date21 = value; OnPropertyChanged("Date21"); }
        }
        public Boolean NameB21
        {
            get { return nameb21; }
            set { nameb21 = value; OnPropertyChanged("NameB21"); }
        }
        public string Name22
        {
            get { return name22; }
            set { name22 = value; OnPropertyChanged("Name22"); }
        }
        public int NameI22
        {
            get { return nameI22; }
            set { nameI22 = value; OnPropertyChanged("NameI22"); }
        }
        public DateTime? Date22
        {
            get { return date22; }
            set { date22 = value; OnPropertyChanged("Date22"); }
        }
        public Boolean NameB22
        {
            get { return nameb22; }
            set { nameb22 = value; OnPropertyChanged("NameB22"); }
        }
        public string Name23
        {
            get { return name23; }
            set { name23 = value; OnPropertyChanged("Name23"); }
        }
        public int NameI23
        {
            get { return nameI23; }
            set { nameI23 = value; OnPropertyChanged("NameI23"); }
        }
        public DateTime? Date23
        {
            get { return date23; }
            set { date23 = value; OnPropertyChanged("Date23"); }
        }
        public Boolean NameB23
        {
            get { return nameb23; }
            set { nameb23 = value; OnPropertyChanged("NameB23"); }
        }
        public string Name24
        {
            get { return name24; }
            set { name24 = value; OnPropertyChanged("Name24"); }
        }
        public int NameI24
        {
            get { return nameI24; }
            set { nameI24 = value; OnPropertyChanged("NameI24"); }
        }
        public DateTime? Date24
        {
            get { return date24; }
            set { date24 = value; OnPropertyChanged("Date24"); }
        }
        public Boolean NameB24
        {
            get { return nameb24; }
            set { nameb24 = value; OnPropertyChanged("NameB24"); }
        }
        /// <summary>
        /// Writing name25 directly, as copie does, bypasses this setter. A bound view then keeps
        /// showing the old text until something raises PropertyChanged for "Name25".
        /// </summary>
        public string Name25
        {
            get { return name25; }
            set { name25 = value; OnPropertyChanged("Name25"); }
        }
        public int NameI25
        {
            get { return nameI25; }
            set { nameI25 = value; OnPropertyChanged("NameI25"); }
        }
        public DateTime? Date25
        {
            get { return date25; }
            set { date25 = value; OnPropertyChanged("Date25"); }
        }
        public Boolean NameB25
        {
            get { return nameb25; }
            set { nameb25 = value; OnPropertyChanged("NameB25"); }
        }
        public string Name26
        {
            get { return name26; }
            set { name26 = value; OnPropertyChanged("Name26"); }
        }
        public int NameI26
        {
            get { return nameI26; }
            set { nameI26 = value; OnPropertyChanged("NameI26"); }
        }
        public DateTime? Date26
        {
            get { return date26; }
            set { date26 = value; OnPropertyChanged("Date26"); }
        }
        public Boolean NameB26
        {
            get { return nameb26; }
            set { nameb26 = value; OnPropertyChanged("NameB26"); }
        }
        public string Name27
        {
            get { return name27; }
            set { name27 = value; OnPropertyChanged("Name27"); }
        }
        public int NameI27
        {
            get { return nameI27; }
            set { nameI27 = value; OnPropertyChanged("NameI27"); }
        }
        public DateTime? Date27
        {
            get { return date27; }
            set { date27 = value; OnPropertyChanged("Date27"); }
        }
        /// <summary>
        /// Setting NameB27 to true and then to false raises two notifications, one per assignment,
        /// because the setter does not compare old and new values.
        /// </summary>
        public Boolean NameB27
        {
            get { return nameb27; }
            set { nameb27 = value; OnPropertyChanged("NameB27"); }
        }
        public string Name28
        {
            get { return name28; }
            set { name28 = value; OnPropertyChanged("Name28"); }
        }
        public int NameI28
        {
            get { return nameI28; }
            set { nameI28 = value; OnPropertyChanged("NameI28"); }
        }
        public DateTime? Date28
        {
            get { return date28; }
            set { date28 = value; OnPropertyChanged("Date28"); }
        }
        public Boolean NameB28
        {
            get { return nameb28; }
            set { nameb28 = value; OnPropertyChanged("NameB28"); }
        }
        public string Name29
        {
            get { return name29; }
            set { name29 = value; OnPropertyChanged("Name29"); }
        }
        public int NameI29
        {
            get { return nameI29; }
            set { nameI29 = value; OnPropertyChanged("NameI29"); }
        }
        public DateTime? Date29
        {
            get { return date29; }
            set { date29 = value; OnPropertyChanged("Date29"); }
        }
        public Boolean NameB29
        {
            get { return nameb29; }
            set { nameb29 = value; OnPropertyChanged("NameB29"); }
        }

        /// <summary>
        /// XmlSerializer creates an instance through the constructor and assigns its members before
        /// anyone can subscribe. Notifications raised while loading therefore reach no handler.
        /// </summary>
        public string Name30
        {
            get { return name30; }
            set { name30 = value; OnPropertyChanged("Name30"); }
        }
        public int NameI30
        {
            get { return nameI30; }
            set { nameI30 = value; OnPropertyChanged("NameI30"); }
        }
        public DateTime? Date30
        {
            get { return date30; }
            set { date30 = value; OnPropertyChanged("Date30"); }
        }
        public Boolean NameB30
        {
            get { return nameb30; }
            set { nameb30 = value; OnPropertyChanged("NameB30"); }
        }
        public string Name31
        {
            get { return name31; }
            set { name31 = value; OnPropertyChanged("Name31"); }
        }
        public int NameI31
        {
            get { return nameI31; }
            set { nameI31 = value; OnPropertyChanged("NameI31"); }
        }
        public DateTime? Date31
        {
            get { return date31; }
            set { date31 = value; OnPropertyChanged("Date31"); }
        }
        public Boolean NameB31
        {
            get { return nameb31; }
            set { nameb31 = value; OnPropertyChanged("NameB31"); }
        }
        /// <summary>
        /// A null string is accepted and stored. Only the initializer supplies "", so after a
        /// setter assigns null, readers see null rather than an empty string.
        /// </summary>
        public string Name32
        {
            get { return name32; }
            set { name32 = value; OnPropertyChanged("Name32"); }
        }
        public int NameI32
        {
            get { return nameI32; }
            set { nameI32 = value; OnPropertyChanged("NameI32"); }
        }
        public DateTime? Date32
        {
            get { return date32; }
            set { date32 = value; OnPropertyChanged("Date32"); }
        }
        public Boolean NameB32
        {
            get { return nameb32; }
            set { nameb32 = value; OnPropertyChanged("NameB32"); }
        }
        public string Name33
        {
            get { return name33; }
            set { name33 = value; OnPropertyChanged("Name33"); }
        }
        public int NameI33
        {
            get { return nameI33; }
            set { nameI33 = value; OnPropertyChanged("NameI33"); }
        }
        public DateTime? Date33
        {
            get { return date33; }
            set { date33 = value; OnPropertyChanged("Date33"); }
        }
        public Boolean NameB33
        {
            get { return nameb33; }
            set { nameb33 = value; OnPropertyChanged("NameB33"); }
        }
        public string Name34
        {
            get { return name34; }
            set { name34 = value; OnPropertyChanged("Name34"); }
        }
        public int NameI34
        {
            get { return nameI34; }
            set { nameI34 = value; OnPropertyChanged("NameI34"); }
        }
        public DateTime? Date34
        {
            get { return date34; }
            set { date34 = value; OnPropertyChanged("Date34"); }
        }
        public Boolean NameB34
        {
            get { return nameb34; }
            set { nameb34 = value; OnPropertyChanged("NameB34"); }
        }
        /// <summary>
        /// Every property setter above raises this event with the property's name, but plain field
        /// writes do not. Listeners subscribe here, and the event holds strong references to their
        /// handlers, so a long-lived instance keeps those handlers reachable until they
        /// unsubscribe.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// It is protected, so derived classes can call it with their own property names.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, the event is null, and invoking it would throw
            // NullReferenceException. This check means a setter on an unbound instance, such as
            // one just built by copie or by XmlSerializer, does nothing beyond storing the value.
            if (PropertyChanged != null)
            {
                // The sender is this instance, and the args carry only the property name, not the
                // old or new value.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
