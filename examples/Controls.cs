// Example of part 005 (UI controls): one window that shows each control with data given here.
// The lab device, system and instrument classes below are the plainest implementations of the
// host's interfaces, which a caller of the library hands in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Agilent.InstrDiag.Common;
using Agilent.InstrDiag.UIControls;

namespace Examples
{
    public static class Controls
    {
        public static int Run(string[] args)
        {
            Application.EnableVisualStyles();
            // Application.Run blocks until the window is closed, so 0 is returned only after that.
            Application.Run(new ControlsForm());
            return 0;
        }
    }

    /// <summary>
    /// Mono's data binding follows a "&lt;property&gt;Changed" event, not PropertyChanged: the
    /// example's classes declare one for each bound property, raised on each PropertyChanged.
    /// </summary>
    public static class ChangedEvents
    {
        public static void Raise(object source, PropertyChangedEventArgs e)
        {
            // Looks up the private instance field behind a field-like event named after the
            // property, for example NameChanged for "Name". Private fields of base classes are not
            // returned, so the event must be declared on the runtime type itself. A missing field,
            // such as one for "InstrTypeStr", or an event with no subscribers makes the
            // null-conditional chain do nothing.
            FieldInfo changed = source.GetType().GetField(e.PropertyName + "Changed", BindingFlags.NonPublic | BindingFlags.Instance);
            (changed?.GetValue(source) as EventHandler)?.Invoke(source, EventArgs.Empty);
        }
    }

    /// <summary>Raises PropertyChanged for the properties that its subclasses set.</summary>
    public abstract class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected Notifier()
        {
            // Every PropertyChanged also raises the matching name-plus-Changed event. Because this
            // handler is always attached, the PropertyChanged invocation in Set is never skipped.
            PropertyChanged += (s, e) => ChangedEvents.Raise(this, e);
        }

        protected void Set<T>(ref T field, T value, string name)
        {
            // Assigns and notifies even when the value is unchanged, so setting Name to its
            // current value still raises PropertyChanged and NameChanged.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class LabDevice : Notifier, ILabDevice
    {
        private string type, serial, name, fwRevision;
        private Image deviceImage;
        /// <summary>
        /// These events are raised only through ChangedEvents.Raise, which finds them by name.
        /// </summary>
        public event EventHandler TypeChanged, SerialChanged, NameChanged, FwRevisionChanged;
        public string Type { get { return type; } set { Set(ref type, value, "Type"); } }
        public string Serial { get { return serial; } set { Set(ref serial, value, "Serial"); } }
        public string Name { get { return name; } set { Set(ref name, value, "Name"); } }
        public string FwRevision { get { return fwRevision; } set { Set(ref fwRevision, value, "FwRevision"); } }
        /// <summary>
        /// DeviceImage raises PropertyChanged, but no DeviceImageChanged event is declared, so
        /// Raise finds nothing for it.
        /// </summary>
        public Image DeviceImage { get { return deviceImage; } set { Set(ref deviceImage, value, "DeviceImage"); } }
    }

    public class LabInstrument : Notifier, ILabInstrument, ILabInstrumentControl
    {
        private string instrName;
        private Image instrumentImage;
        public event EventHandler InstrNameChanged;
        public string InstrName { get { return instrName; } set { Set(ref instrName, value, "InstrName"); } }
        /// <summary>
        /// The instrument object is its own control object.
        /// </summary>
        public ILabInstrumentControl Control { get { return this; } }
        /// <summary>The picture of the instrument's type: a new one is told as an "InstrTypeStr" change.</summary>
        public Image InstrumentImage { get { return instrumentImage; } set { Set(ref instrumentImage, value, "InstrTypeStr"); } }
    }

    public class LabSystem : Notifier, ILabSystem
    {
        private string sysName;
        public event EventHandler SysNameChanged;
        public string SysName { get { return sysName; } set { Set(ref sysName, value, "SysName"); } }
        /// <summary>
        /// A get-only list: callers can add to it but cannot replace it, and adding an item raises
        /// no notification.
        /// </summary>
        public IList<ILabInstrument> SysInstruments { get; } = new List<ILabInstrument>();
    }

    /// <summary>A row of the editable list.</summary>
    public class ModuleItem : EditableItemList.Item
    {
        private string serial = string.Empty;
        /// <summary>
        /// Each event name matches a property name plus "Changed", so ChangedEvents.Raise can find
        /// its field.
        /// </summary>
        public event EventHandler SelectedChanged, TextChanged, ForeColorChanged, SerialChanged;

        public ModuleItem()
        {
            // Provides the same bridge as Notifier, here for the PropertyChanged event inherited
            // from EditableItemList.Item.
            PropertyChanged += (s, e) => ChangedEvents.Raise(this, e);
        }

        /// <summary>
        /// Notifies through the base class's RaisePropertyChanged rather than Set, so SerialChanged
        /// is reached through the handler attached in the constructor.
        /// </summary>
        public string Serial { get { return serial; } set { serial = value; RaisePropertyChanged("Serial"); } }
    }

    public class ControlsForm : Form
    {
        public readonly EditableItemList List = new EditableItemList { Dock = DockStyle.Fill };
        public readonly FilterPanel Filter = new FilterPanel { Dock = DockStyle.Top, Caption = "FilterPanel" };
        public readonly HeaderName Header = new HeaderName { Location = new Point(10, 20) };
        public readonly LcModule Module = new LcModule { Location = new Point(10, 20) };
        /// <summary>
        /// A second LcModule on the same device, drawn in its small view with a gray border.
        /// </summary>
        public readonly LcModule SmallModule = new LcModule { Location = new Point(255, 20), SmallView = true, BorderColor = Color.Gray };
        public readonly LcModuleOld OldModule = new LcModuleOld { Location = new Point(10, 105) };
        public readonly RowLcModule Row = new RowLcModule { Location = new Point(10, 190), Width = 480 };
        public readonly PictureBox GreyImage = new PictureBox { Location = new Point(10, 55), Size = new Size(125, 85), BorderStyle = BorderStyle.FixedSingle };
        public readonly PictureBox GreyModule = new PictureBox { Location = new Point(140, 55), Size = new Size(245, 85), BorderStyle = BorderStyle.FixedSingle };
        public readonly Label Bound = new Label { Location = new Point(270, 26), Size = new Size(220, 20) };
        public readonly Label Status = new Label { Dock = DockStyle.Bottom, Height = 22 };
        /// <summary>
        /// These initial values go through Set, so notifications fire before anything has
        /// subscribed.
        /// </summary>
        public readonly LabDevice Device = new LabDevice { Type = "G1311B", Serial = "DEAB000001", Name = "Quat. Pump", FwRevision = "A.06.32" };
        public readonly LabSystem System = new LabSystem { SysName = "LC system 1" };
        public readonly LabInstrument Instrument = new LabInstrument { InstrName = "1260 Infinity" };
        public readonly DataBinder Binder = new DataBinder();
        /// <summary>
        /// Counts UpdateDevice calls; the count numbers the device's new name, serial and firmware
        /// revision.
        /// </summary>
        private int updates;

        public ControlsForm()
        {
            Text = "UI controls";
            ClientSize = new Size(1000, 620);
            Device.DeviceImage = Plain(120, 80, Color.SteelBlue);
            Instrument.InstrumentImage = Plain(32, 32, Color.SteelBlue);
            System.SysInstruments.Add(Instrument);
            // The system holds two instruments, and only the first one has an image.
            System.SysInstruments.Add(new LabInstrument { InstrName = "Second instrument" });

            // 1. EditableItemList
            List.HeaderText = "Modules";
            List.ShowSelectAllCheckBox = true;
            List.CheckBoxColumnHeader = "All";
            List.NoItemsMessage = "No modules";
            List.AddColumn(new EditableItemList.Column("Name", 150, false, "Text"));
            List.AddColumn(new EditableItemList.Column("Serial", 110, true, "Serial"));
            List.AddItem(new ModuleItem { Text = "Pump", Serial = "DEAB000001", ToolTipText = "a pump" });
            List.AddItem(new ModuleItem { Text = "Detector", Serial = "DEAC000002", Mandatory = true });
            // The serial is numbered from the item count before the add, because the object
            // initializer runs before AddItem: with two items, the new one gets "DEAD000002".
            List.AddItemClicked += (s, e) => { List.AddItem(new ModuleItem { Text = "New module", Serial = "DEAD" + List.Items.Length.ToString("000000") }); Show("AddItemClicked"); };
            // The text is read from e.Item after the item has left the list; the object itself is
            // still readable.
            List.RemoveItemClicked += (s, e) => { List.RemoveItem(e.Item); Show("RemoveItemClicked: " + e.Item.Text); };
            GroupBox listGroup = Group("EditableItemList", 10, 10, 470, 250, List);
            listGroup.Controls.Add(Button("Clear list", 0, 0, List.ClearItems));
            // Controls[1] is the button just added, since index 0 is the list that Group put in;
            // the button is docked to the group's bottom edge.
            listGroup.Controls[1].Dock = DockStyle.Bottom;
            Controls.Add(listGroup);

            // 2. FilterPanel (it sets its parent's height), HeaderPanel, GradPanel, TransparentLabel
            Filter.ExpandedHeight = 150;
            // Filter sits in holder below, so the parent whose height it sets is that panel and
            // not the group box.
            Filter.Height = 150;
            Filter.ChangedState += (s, e) => Show("ChangedState: " + (Filter.Collapsed ? "collapsed" : "expanded"));
            HeaderPanel headerPanel = new HeaderPanel { Dock = DockStyle.Top };
            headerPanel.Controls.Add(new TransparentLabel { LblText = "HeaderPanel", ForeColor = Color.White, Location = new Point(4, 3), Size = new Size(200, 15) });
            GradPanel grad = new GradPanel { Dock = DockStyle.Fill, GradCol1 = Color.SteelBlue, GradCol2 = Color.MidnightBlue };
            grad.Controls.Add(new TransparentLabel { LblText = "GradPanel with a TransparentLabel", ForeColor = Color.White, Location = new Point(10, 40), Size = new Size(300, 20) });
            // grad is added before headerPanel on purpose: docking handles the control added last
            // first, so the Top-docked header takes the top strip and the Fill panel takes the
            // rest.
            Filter.pContent.Controls.Add(grad);
            Filter.pContent.Controls.Add(headerPanel);
            // The holder panel is the same size as Filter's expanded height.
            Panel holder = new Panel { Location = new Point(10, 20), Size = new Size(450, 150) };
            holder.Controls.Add(Filter);
            Controls.Add(Group("FilterPanel, HeaderPanel, GradPanel, TransparentLabel", 10, 270, 470, 190, holder));

            // 3. HeaderName: a lab system, then an instrument
            Header.DataSource = System;
            GroupBox headerGroup = Group("HeaderName", 10, 470, 470, 120, Header);
            // HeaderName switches between the two source kinds at run time by replacing its
            // DataSource.
            headerGroup.Controls.Add(Button("Show system", 10, 75, () => Header.DataSource = System));
            headerGroup.Controls.Add(Button("Show instrument", 130, 75, () => Header.DataSource = Instrument));
            // Changes both names through Set, raising SysNameChanged and InstrNameChanged,
            // whichever source HeaderName shows at the time.
            headerGroup.Controls.Add(Button("Rename", 250, 75, () => { System.SysName += "+"; Instrument.InstrName += "+"; }));
            Controls.Add(headerGroup);

            // 4. LcModule (standard and small), LcModuleOld, RowLcModule, following the device
            Module.DataSource = Device;
            // All four module views share the single Device object.
            SmallModule.DataSource = Device;
            OldModule.DataSource = Device;
            Row.DataSource = Device;
            Row.RowControl = new Label { Text = "RowLcModule: row content", Height = 60 };
            GroupBox modules = Group("LcModule, LcModuleOld, RowLcModule", 490, 10, 500, 320, Module, SmallModule, OldModule, Row);
            modules.Controls.Add(Button("Update device", 10, 285, UpdateDevice));
            Controls.Add(modules);

            // 5. ControlHelper and DataBinder
            Binder.AddBinding(Bound, "Text", Device, "Name");
            // This overload takes a handler instead of a control property; the handler writes the
            // changed property's name to the status line.
            Binder.AddBinding((s, e) => Show("Device changed: " + e.PropertyName), Device);
            GroupBox helpers = Group("ControlHelper, DataBinder", 490, 340, 500, 160, GreyImage, GreyModule, Bound);
            helpers.Controls.Add(Button("Grey copy", 10, 22, GreyCopy));
            // Binder.ClearBindings is passed as a method group, so one click clears every binding
            // added above.
            helpers.Controls.Add(Button("Clear bindings", 140, 22, Binder.ClearBindings));
            Controls.Add(helpers);
            Controls.Add(Status);
        }

        /// <summary>Changes the device while drawing of the modules is suspended.</summary>
        public void UpdateDevice()
        {
            // The count is incremented first, so the first click gives "Quat. Pump 1",
            // "DEAB000001" and "A.06.33". The parentheses make 32 + updates an integer sum;
            // without them, the result would be "A.06.321".
            updates++;
            // Only Row's drawing is suspended while the three setters each raise their
            // notification; the other module views are not suspended.
            ControlHelper.SuspendDrawing(Row);
            Device.Name = "Quat. Pump " + updates;
            Device.Serial = "DEAB" + updates.ToString("000000");
            Device.FwRevision = "A.06." + (32 + updates);
            ControlHelper.ResumeDrawing(Row);
        }

        /// <summary>Shows a grey copy of the device image, and of the standard LcModule painted into a bitmap.</summary>
        public void GreyCopy()
        {
            // The cast relies on DeviceImage being a Bitmap, which Plain made it in the
            // constructor; any other Image type throws InvalidCastException.
            GreyImage.Image = ControlHelper.MakeGrayscale((Bitmap)Device.DeviceImage);
            // copy is disposed when this block ends; GreyModule keeps the image that MakeGrayscale
            // returned.
            using (Bitmap copy = new Bitmap(Module.Width, Module.Height))
            {
                using (Graphics g = Graphics.FromImage(copy))
                    ControlHelper.PaintControl(g, Module);
                GreyModule.Image = ControlHelper.MakeGrayscale(copy);
            }
        }

        private void Show(string text)
        {
            Status.Text = text;
            // Each message also goes to the console, so events can be followed outside the window.
            Console.WriteLine(text);
        }

        private static Bitmap Plain(int width, int height, Color color)
        {
            // The bitmap is returned undisposed, and the caller owns it.
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }

        private static GroupBox Group(string text, int x, int y, int width, int height, params Control[] controls)
        {
            GroupBox group = new GroupBox { Text = text, Location = new Point(x, y), Size = new Size(width, height) };
            // Controls are added in the order given; the caller still has to add the group itself
            // to the form.
            group.Controls.AddRange(controls);
            return group;
        }

        private static Button Button(string text, int x, int y, Action click)
        {
            Button button = new Button { Text = text, Location = new Point(x, y), Size = new Size(115, 25) };
            // Wrapping the Action lets method groups such as List.ClearItems serve directly as
            // click handlers.
            button.Click += (s, e) => click();
            return button;
        }
    }
}
