/*
 * Entity for the script table: a named, dated collection of steps, with a flag marking state
 * scripts and a separate StateSteps set. Steps form a tree through StepIdParent; GetRootStep picks
 * the step without a parent, and Flatten walks the tree in pre-order from it. Copying puts the
 * same Step objects into new collections, and CompareTo orders scripts by name.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Utilities;
using GALMEZA.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace GALMEZA.TestExecutive.DB
{
    [Table("script")]
    public class Script : BindableBase, ITEReadableModel, IKeyData, INameData, ICloneable, IComparable
    {
        public int Id { get; set; }
        [Required]
        [StringLength(300)]
        public string Name { get; set; }
        [Column("Is_state")]
        public bool IsState { get; set; }
        [Column("Create_date", TypeName = "datetime")]
        public DateTime CreateDate { get; set; }

        public virtual ObservableCollection<Step> Steps { get; set; }
        
        public virtual ICollection<Step> StateSteps { get; set; }     

        //NOT MAPPED FIELDS

        private bool _isDirty;
        /// <summary>
        /// Raises change notifications; the copy constructor does not carry it over.
        /// </summary>
        [NotMapped]
        public bool IsDirty
        {
            get { return _isDirty; }
            set { SetProperty(ref _isDirty, value); }
        }

        public Script()
        {
            Steps = new ObservableCollection<Step>();
            StateSteps = new HashSet<Step>();
        }
        /// <summary>
        /// A new script gets newScriptIdx as Id (-1 by default) and the current local time as
        /// CreateDate.
        /// </summary>
        public Script(string name, bool isState = false, int newScriptIdx = -1) : this()
        {
            this.Name = name;
            this.Id = newScriptIdx;
            this.IsState = isState;
            this.CreateDate = DateTime.Now;
        }
        /// <summary>
        /// Does not chain to this(). Id stays 0 and IsDirty stays false, while the new collections
        /// hold the same Step instances as the source.
        /// </summary>
        public Script(Script basedOn)
        {
            this.Name = basedOn.Name;
            this.IsState = basedOn.IsState;
            this.CreateDate = basedOn.CreateDate;
            this.StateSteps = new HashSet<Step>(basedOn.StateSteps);
            this.Steps = new ObservableCollection<Step>(basedOn.Steps);
        }
        public object Clone()
        {
            return new Script(this);
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
        public int CompareTo(object obj)
        {
            // Two scripts compare by Name with string.Compare, where a null name sorts first. Any
            // other object goes to string.CompareTo, which returns 1 for null and throws
            // ArgumentException for a non-string.
            return obj is Script other ? string.Compare(this.Name, other.Name) : this.Name.CompareTo(obj);
        }
        #region getters
        /// <summary>
        /// Returns the first step whose StepIdParent has no value, or null when Steps is empty or
        /// every step has a parent.
        /// </summary>
        public Step GetRootStep()
            => Steps.FirstOrDefault(x => !x.StepIdParent.HasValue);
        public IEnumerable<Step> Flatten()
            => TreeUtilities.PreOrderFlattenRecursive(GetRootStep());
        #endregion
    }
    
}
