/*
 * Test executive user entity mapped to the user table, holding the name, access level and
 * password. Both constructors that take data, as well as Clone, assign through SetData, so every
 * copy carries all four values, including Id.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALMEZA.TestExecutive.DB
{
    /// <summary>
    /// Structure represents test executive user (operator or administrator).
    /// </summary>
    [Table("user")]
    public class TEUser : IKeyData, INameData, ICloneable, ITEUser
    {
        public int Id { get; set; }

        [Required]
        [StringLength(64)]
        public string Name { get; set; }

        /// <summary>
        /// Access level defines accessibility of the Test Executive functionalities.
        /// </summary>
        [Column("Access_level")]
        public WorkerUserLevel AccessLevel { get; set; }

        /// <summary>
        /// Stored exactly as passed in, up to 300 characters.
        /// </summary>
        [Required]
        [StringLength(300)]
        public string Password { get; set; }

        public TEUser() { }

        /// <summary>
        /// Copies Id as well, so a user built from another keeps the same identity.
        /// </summary>
        public TEUser(ITEUser basedOn)
        {
            SetData(basedOn);
        }

        /// <summary>
        /// Id comes from newUserIdx, which is -1 when it is left out.
        /// </summary>
        public TEUser(string name, string password, WorkerUserLevel accessLevel, int newUserIdx = -1) : this()
        {
            SetData(name, password, accessLevel, newUserIdx);
        }

        /// <summary>
        /// Overwrites all four values, Id included, on an existing instance.
        /// </summary>
        public void SetData(ITEUser basedOn)
        {
            Name = basedOn.Name;
            Id = basedOn.Id;
            AccessLevel = basedOn.AccessLevel;
            Password = basedOn.Password;
        }

        void SetData(string name, string password, WorkerUserLevel accessLevel, int newUserIdx)
        {
            Name = name;
            Id = newUserIdx;
            AccessLevel = accessLevel;
            Password = password;
        }

        public object Clone() => new TEUser(this);
    }
}
