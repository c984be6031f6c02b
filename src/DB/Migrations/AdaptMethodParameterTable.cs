/*
 * Supplies a MySQL script, run through the SqlScriptMigration base, that adapts the
 * method_parameter table. It adds the enum_source and parity columns, redefines default_value as
 * VARCHAR(300) NOT NULL, then shortens description to 300 characters before narrowing that column.
 * Unique checks, foreign key checks and SQL mode are saved into session variables first and
 * restored at the end.
 */
using GALMEZA.Databases.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    public partial class AdaptMethodParameterTable : SqlScriptMigration
    {
        /// <summary>
        /// The UPDATE must run before description is narrowed, because STRICT_TRANS_TABLES makes
        /// MySQL reject an ALTER that would cut longer data. For example, a 450-character
        /// description keeps its first 300 characters.
        /// </summary>
        public override string SqlContent => @"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                               SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;
                                               SET @OLD_SQL_MODE=@@SQL_MODE, SQL_MODE='ONLY_FULL_GROUP_BY,STRICT_TRANS_TABLES,NO_ZERO_IN_DATE,NO_ZERO_DATE,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
                                                                                   
                                               ALTER TABLE `method_parameter` 
                                               ADD COLUMN `enum_source` VARCHAR(64) NULL DEFAULT NULL AFTER `unit_of_measure`,
                                               ADD COLUMN `parity` TINYINT(1) NOT NULL AFTER `enum_source`,
                                               CHANGE COLUMN `default_value` `default_value` VARCHAR(300) NOT NULL AFTER `position`;
                                               
                                               UPDATE `method_parameter` 
                                               SET description = SUBSTRING(description, 1, 300)
                                               WHERE description IS NOT NULL;
                                               
                                               ALTER TABLE `method_parameter` 
                                               CHANGE COLUMN `description` `description` VARCHAR(300) NULL DEFAULT NULL AFTER `default_value`;
                                                                                  
                                               SET SQL_MODE=@OLD_SQL_MODE;
                                               SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                               SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;";
    }
}
