using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.MVVM;

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// A reusable method with parameters; steps reference it.
    /// </summary>
    [Table("method")]
    public class Method : BindableBase, IKeyData, INameData, ICloneable
    {
        #region Private members

        private string _name;
        private System.Collections.ObjectModel.ObservableCollection<MethodParameter> _parameters;

        #endregion

        #region Entity Properties

        public int Id { get; set; }

        [Required]
        [StringLength(300)] // Must be 1 bigger than MaxLength in GUI
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Steps using this method. Deleting the method nulls their MethodId instead of deleting
        /// them.
        /// </summary>
        public virtual System.Collections.Generic.ICollection<Step> Steps { get; set; }

        public virtual System.Collections.ObjectModel.ObservableCollection<MethodParameter> Parameters
        {
            get => _parameters;
            set => SetProperty(ref _parameters, value);
        }

        #endregion

        /// <summary>
        /// Initializes a new <see cref="Method"/> object with empty steps and parameters.
        /// </summary>
        public Method()
        {
            Steps = new HashSet<Step>();
            Parameters = new System.Collections.ObjectModel.ObservableCollection<MethodParameter>();
        }

        /// <summary>
        /// Initializes a new <see cref="Method"/> object with the specified name.
        /// </summary>
        /// <param name="name">The new method's name</param>
        /// <param name="newMethodIdx">The new method's ID</param>
        public Method(string name, int newMethodIdx = -1) : this()
        {
            // -1 marks a method that is not yet saved.
            Id = newMethodIdx;
            Name = name;
        }

        /// <summary>
        /// Duplicates an existing Method
        /// </summary>
        /// <param name="basedOn">The Method being duplicated</param>
        public Method(Method basedOn)
        {
            // Shallow copy sharing Step and MethodParameter instances with the source; Id is left
            // at 0.
            Name = basedOn.Name;
            Steps = new HashSet<Step>(basedOn.Steps);
            Parameters = new System.Collections.ObjectModel.ObservableCollection<MethodParameter>(basedOn.Parameters);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }

        public object Clone()
        {
            return new Method(this);
        }
    }
}
