using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;

namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// Centralizes and simplifies the Binding related functionality for TestRunnerForm
    /// </summary>
    public class DataBinder
    {
        //These list are for divesting and unhooking the Testvariables
        //No need for a Dictionary (This is not the distorted wallaby) list will cut it
        private List<Control> dataBindingList;
        private List<BindingStruct> propChangedBindings;    //This is a dummy class that divests
                                                            //for property changed

        public DataBinder()
        {
            this.dataBindingList = new List<Control>();
            this.propChangedBindings = new List<BindingStruct>();
        }

        /// <summary>
        /// Each callback is unhooked before Dispose, which nulls the fields read here. Clearing
        /// DataBindings removes every binding on the control, including ones not added through this
        /// class. Afterwards both lists are empty and the binder can be reused.
        /// </summary>
        public void ClearBindings()
        {
            foreach (BindingStruct b in this.propChangedBindings)
            {
                b.DataSource.PropertyChanged -= b.Callback;
                b.Dispose();    //Renders object unusable
            }

            foreach (Control c in this.dataBindingList)
                c.DataBindings.Clear();

            this.propChangedBindings.Clear();
            this.dataBindingList.Clear();
        }

        /// <summary>
        /// Registering the same callback twice subscribes it and records it twice, and
        /// ClearBindings removes one subscription per record. A null dataSource throws before
        /// anything is recorded.
        /// </summary>
        public void AddBinding(PropertyChangedEventHandler callback, 
                               INotifyPropertyChanged dataSource)
        {
            BindingStruct binding = new BindingStruct(callback, dataSource);
            dataSource.PropertyChanged += callback;
            this.propChangedBindings.Add(binding);
        }

        /// <summary>
        /// The control is recorded only after DataBindings.Add succeeds, so a failed binding leaves
        /// no entry.
        /// </summary>
        public void AddBinding(Control bindingObj, string propertyName, object dataSource, string memberName)
        {
            bindingObj.DataBindings.Add(propertyName, dataSource, memberName);
            this.dataBindingList.Add(bindingObj);
        }

        /// <summary>
        /// This exists as an object we can keep track of to Un-Divest/remove our eventhandler from
        /// the object's event list.
        /// </summary>
        private class BindingStruct :IDisposable
        {
            private PropertyChangedEventHandler callback;   
            private INotifyPropertyChanged dataSource;

            public BindingStruct(PropertyChangedEventHandler callback, INotifyPropertyChanged dataSource)
            {
                this.callback = callback;
                this.dataSource = dataSource;
            }

            public PropertyChangedEventHandler Callback
            {
                get { return this.callback; }
                set { this.callback = value; }
            }

            public INotifyPropertyChanged DataSource
            {
                get { return this.dataSource; }
                set { this.dataSource = value; }
            }

            /// <summary>
            /// Only drops the references; nothing unmanaged is held.
            /// </summary>
            public void Dispose()
            {
                this.dataSource = null;
                this.callback = null;
            }
        }
    }
}
