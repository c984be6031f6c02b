/*
 * Entity mapped to the method_parameter table, describing one parameter of a method: its name,
 * data type, parity, optional flag, position, default and bounds kept as strings, and the values
 * steps give it. Bindable properties raise change notifications through SetProperty. DataType and
 * Parity each have an ObjectWrapperModel companion, and SetDataType, SetParity and the companion
 * setters keep each pair in sync. Instances are built empty, from a ParameterBase, or copied from
 * another MethodParameter, which is what Clone does.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GALMEZA.Extensions;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Parameter;
using GALMEZA.MVVM;

namespace GALMEZA.TestExecutive.DB
{
    [Table("method_parameter")]
    public partial class MethodParameter : BindableBase
        , IKeyData, INameData, IParameter, IMethodParameter, ICloneable
    {
        /// <summary>
        /// Key. The ParameterBase constructor sets it to newMethodParameterIdx, which defaults to
        /// -1, while the copy constructor leaves it at 0.
        /// </summary>
        public int Id { get; set; }
        [Column("Method_id")]
        public int MethodId { get; set; }
        [NotMapped]
        private string _name;
        [Required]
        [StringLength(300)]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        [Column("Data_type")]
        public GALMEZA.CommonModels.DataType DataType { get; set; }
        //used to update mapped col
        [NotMapped]
        private ObjectWrapperModel _selectedDataType;
        /// <summary>
        /// A non-null wrapper also writes DataType from its Context. That Context must box a
        /// DataType, or the unboxing cast throws. Null only clears the wrapper and leaves DataType
        /// as it was.
        /// </summary>
        [NotMapped]
        public ObjectWrapperModel SelectedDataType
        {
            get { return _selectedDataType; }
            set {
                if (value != null)
                    this.DataType = (GALMEZA.CommonModels.DataType)value.Context;
                SetProperty(ref _selectedDataType, value); 
            } 
        }
        [NotMapped]
        private bool _isOptional;
        [Column("Is_optional")]
        public bool IsOptional
        {
            get { return _isOptional; }
            set { SetProperty(ref _isOptional, value); }
        }
        private int _position;
        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value); }
        }
        [NotMapped]
        private string _defaultValue;
        [Required]
        [StringLength(300)]
        [Column("Default_value")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { SetProperty(ref _defaultValue, value); }
        }
        [NotMapped]
        private string _minValue;
        [StringLength(300)]
        [Column("Min_value")]
        public string MinValue
        {
            get { return _minValue; }
            set { SetProperty(ref _minValue, value); }
        }
        [NotMapped]
        private string _maxValue;
        [StringLength(300)]
        [Column("Max_value")]
        public string MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value); }
        }
        [Column("Parity")]
        public GALMEZA.CommonModels.ParityType Parity { get; set; }
        //used to update mapped col
        [NotMapped]
        private ObjectWrapperModel _selectedParity;
        /// <summary>
        /// Same pattern as SelectedDataType: a non-null wrapper's Context must box a ParityType,
        /// and it updates Parity before the wrapper is stored.
        /// </summary>
        [NotMapped]
        public ObjectWrapperModel SelectedParity
        {
            get { return _selectedParity; }
            set
            {
                if (value != null)
                    this.Parity = (GALMEZA.CommonModels.ParityType)value.Context;
                SetProperty(ref _selectedParity, value);
            }
        }
        [Column("Enum_source")]
        [StringLength(64)]
        public string EnumSource { get; set; }
        public virtual Method Method { get; set; }
        public virtual ICollection<ParameterValue> ParameterValues { get; set; }

        //----------below fields are not in the database but can be changed on the fly. 

        [NotMapped]
        public ObservableCollection<ObjectWrapperModel> DataSourceOptions { get; set; }
        /// <summary>
        /// Always false for a method parameter.
        /// </summary>
        [NotMapped]
        public bool IsJudgement => false;
        [NotMapped]
        public bool DataTypeChanged { get; set; }
        [NotMapped]
        public bool IsUserChangeable { get; set; }
        [NotMapped]
        public int Delay { get; set; }
        /// <summary>
        /// Explicit IParameter member that returns the same collection. IEnumerable&lt;T&gt;
        /// covariance lets the ICollection&lt;ParameterValue&gt; pass as
        /// IEnumerable&lt;IParamValue&gt;.
        /// </summary>
        IEnumerable<IParamValue> IParameter.ParameterValues
        {
            get
            {
                return ParameterValues;
            }
        }

        /// <summary>
        /// Starts with an empty value set, the type name as Name and Numeric64 as data type.
        /// SetParity is not called here, so SelectedParity stays null and Parity keeps the enum's
        /// default value.
        /// </summary>
        public MethodParameter()
        {
            ParameterValues = new HashSet<ParameterValue>();
            Name = nameof(MethodParameter);
            SetDataType(CommonModels.DataType.Numeric64);
        }

        /// <summary>
        /// Runs the default constructor first and then overwrites its defaults from parameter. A
        /// null parameter throws before anything is copied.
        /// </summary>
        public MethodParameter(ParameterBase parameter, int methodId, int position, int newMethodParameterIdx = -1) : this()
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));
            Initialize(parameter, methodId, position, newMethodParameterIdx);
        }
        /// <summary>
        /// Duplicates an existing MethodParameter: a shallow copy sharing the Method and
        /// ParameterValue instances with the source; Id is left at 0.
        /// </summary>
        public MethodParameter(MethodParameter basedOn)
        {
            // Does not chain to this(). DataSourceOptions, Delay and DataTypeChanged keep their
            // defaults instead of coming from basedOn.
            MethodId = basedOn.MethodId;
            Name = basedOn.Name;
            Position = basedOn.Position;
            MinValue = basedOn.MinValue;
            MaxValue = basedOn.MaxValue;
            DefaultValue = basedOn.DefaultValue;
            IsOptional = basedOn.IsOptional;
            IsUserChangeable = basedOn.IsUserChangeable;
            EnumSource = basedOn.EnumSource;
            SetParity(basedOn.Parity);
            SetDataType(basedOn.DataType);
            Method = basedOn.Method;
            // The new set holds the same ParameterValue objects. basedOn.ParameterValues must not
            // be null, since the HashSet constructor throws on a null source.
            ParameterValues = new HashSet<ParameterValue>(basedOn.ParameterValues);
        }
        /// <summary>
        /// Copies the ParameterBase fields and marks the parameter user changeable. SetParity and
        /// SetDataType run last so that both wrappers match the copied enums.
        /// </summary>
        private void Initialize(ParameterBase parameter, int methodId, int position, int newParameterIdx)
        {
            MethodId = methodId;
            Id = newParameterIdx;
            this.Name = parameter.Name;
            Position = position;
            this.MinValue = parameter.MinValue;
            this.MaxValue = parameter.MaxValue;
            this.DefaultValue = parameter.DefaultValue;
            IsUserChangeable = true;
            IsOptional = parameter.IsOptional;
            // A null EnumSource is stored as an empty string.
            this.EnumSource = parameter.EnumSource ?? string.Empty;
            SetParity(parameter.Parity);
            SetDataType(parameter.DataType);
        }

        /// <summary>
        /// Both setters store the enum and rebuild its wrapper, with the enum name as text and the
        /// value as Context; for example, Numeric64 gives a wrapper showing "Numeric64". The
        /// wrapper setter then writes the same enum again, which changes nothing.
        /// </summary>
        public void SetParity(ParityType newParity)
        {
            this.Parity = newParity;
            SelectedParity = new ObjectWrapperModel(Parity.ToString(), Parity);
        }
        public void SetDataType(GALMEZA.CommonModels.DataType newDataType)
        {
            this.DataType = newDataType;
            SelectedDataType = new ObjectWrapperModel(DataType.ToString(), DataType);
        }

        public object Clone()
        {
            return new MethodParameter(this);
        }

        public override string ToString()
        {
            // Falls back to the object's default text when Name is null.
            return Name ?? base.ToString();
        }
    }
}
