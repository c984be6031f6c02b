/*
 * Entity for the parameter_value table, holding the value that one step gives one method
 * parameter. The value is either text in Value or a link to a Data row, and the Data setter keeps
 * Data and DataId together. SetDataRelation and EraseDataRelation switch between the linked and
 * the plain-text form. Unmapped properties carry selection state and option lists, and a chosen
 * enum wrapper whose Context is a byte writes that byte into Value. Values are created from ids,
 * from a MethodParameter's defaults, or by copying; Clone copies without the option lists.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.MVVM;
using GALMEZA.CommonModels.Interfaces;
using System.Collections.ObjectModel;
using GALMEZA.CommonModels;

namespace GALMEZA.TestExecutive.DB
{
    [Table("parameter_value")]
    public class ParameterValue : BindableBase, IParamValue, IPropertyEditable, ICloneable
    {
        [Column("Step_id")]
        public int StepId { get; set; }
        [Column("Method_parameter_id")]
        public int MethodParameterId { get; set; }
        [Column("Data_id")]
        public int? DataId { get; set; }
        private string _value;
        [Required]
        [StringLength(300)]
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
        private bool _isUserVisible;
        [Column("Is_user_visible")]
        public bool IsUserVisible
        {
            get { return _isUserVisible; }
            set { SetProperty(ref _isUserVisible, value); }
        }
        private Data _data;
        public virtual Data Data
        {
            get => _data;
            // Keeps DataId matched to the linked row, so assigning null also sets DataId to null.
            set { DataId = value?.Id; SetProperty(ref _data, value); }
        }
        public virtual MethodParameter MethodParameter { get; set; }
        public virtual Step Step { get; set; }


        //NOT MAPPED FIELDS

        private DataTable _selectedTable;
        [NotMapped]
        public DataTable SelectedTable
        {
            get { return _selectedTable; }
            set { SetProperty(ref _selectedTable, value); }
        }
        private ObservableCollection<Data> _dataOptions; //need to populate multiple drop down controls
        [NotMapped]
        public ObservableCollection<Data> DataOptions
        {
            get { return _dataOptions; }
            set { SetProperty(ref _dataOptions, value); }
        }
        private ObjectWrapperModel _selectedEnumValue;
        [NotMapped]
        public ObjectWrapperModel SelectedEnumValue
        {
            get { return _selectedEnumValue; }
            set { SetProperty(ref _selectedEnumValue, value);
                // Only a byte Context changes Value, as its decimal text; for example, byte 3
                // gives "3". Any other Context, or null, leaves Value untouched.
                if (_selectedEnumValue?.Context is byte b)
                    Value = b.ToString();
            }
        }
        [NotMapped]
        public object CustomData { get; set; }
        [NotMapped]
        public IParameter ParameterKey
        {
            get => MethodParameter;
            set => MethodParameter = value as MethodParameter;
        }

        /// <summary>
        /// Values are visible unless another constructor sets otherwise.
        /// </summary>
        public ParameterValue()
        {
            IsUserVisible = true;
        }
        /// <summary>
        /// A null value is stored as an empty string.
        /// </summary>
        public ParameterValue(int stepId, int methodParamId, string value = null) : this()
        {
            this.StepId = stepId;
            this.MethodParameterId = methodParamId;
            this.Value = value ?? string.Empty;
        }
        /// <summary>
        /// Does not chain to this(). Visibility comes from the parameter instead, so optional
        /// parameters start hidden, and Value starts at the parameter's default.
        /// </summary>
        public ParameterValue(int stepId, MethodParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            this.StepId = stepId;
            MethodParameter = parameter;
            this.MethodParameterId = parameter.Id;
            this.Value = parameter.DefaultValue;
            this.IsUserVisible = !parameter.IsOptional;
            this.DataId = null;
        }
        public ParameterValue(ParameterValue basedOn, bool copyDataOptionsCol = false)
        {
            if (basedOn == null)
                throw new ArgumentNullException(nameof(basedOn));
            // The Data setter overwrites DataId from Data.Id, so DataId is set afterwards to keep
            // the source's id even when Data is null.
            this.Data = basedOn.Data;
            this.DataId = basedOn.DataId;
            this.IsUserVisible = basedOn.IsUserVisible;
            this.MethodParameter = basedOn.MethodParameter;
            this.MethodParameterId = basedOn.MethodParameterId;
            this.ParameterKey = basedOn.ParameterKey;
            // Runs before Value is copied, so a byte Context cannot leave a Value that differs
            // from the source's.
            this.SelectedEnumValue = basedOn.SelectedEnumValue;
            this.Step = basedOn.Step;
            this.StepId = basedOn.StepId;
            this.Value = basedOn.Value;
            
            // Option lists and the table selection are shared with the source only when asked for,
            // and Clone passes false. CustomData is never copied.
            if (!copyDataOptionsCol)
                return;
            
            this.DataOptions = basedOn.DataOptions;
            this.SelectedTable = basedOn.SelectedTable;
        }
        /// <summary>
        /// Linking a row empties the text Value, so the value is carried by the Data link alone.
        /// </summary>
        public void SetDataRelation(Data data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            this.Data = data;
            this.Value = string.Empty;
        }

        public void EraseDataRelation()
        {
            // Returns at once when no data is linked. Clearing Data clears DataId too, and Value
            // goes back to the parameter default, or to null when there is no parameter.
            if (this.Data == null)
                return;
            this.Data = null;
            this.Value = MethodParameter?.DefaultValue;
        }
        public override string ToString()
        {
            return $"{ParameterKey.Name }->{ this.Value }";
        }
        public object Clone()
        {
            return new ParameterValue(this, false);
        }

    }
}
