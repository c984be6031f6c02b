/*
 * Migration that brings an existing MySQL schema of the test executive into line with the entities
 * that TestExecDbContext maps. The DbContext attribute ties it to that context. Its Migration id
 * sorts it after AddParameterPositionAndStepState, whose nullable `step.state_id` column the new
 * `fk_step_state1` key needs. SqlScriptMigration's Up passes SqlContent to MigrationBuilder.Sql,
 * so the whole script runs as one command. That base class defines only the upgrade.
 */
using GALMEZA.Databases.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    /// <summary>
    /// Brings the tables to the entities that the context maps: `model` becomes `script` and
    /// `step_parameter_value` becomes `parameter_value`, the missing columns are added, the columns
    /// that entities leave empty become nullable, and the keys take the delete rules that the
    /// context declares. A key's rule changes by dropping the key and adding it again.
    /// </summary>
    [DbContext(typeof(TestExecDbContext))]
    [Migration("20220401120000_AdaptTablesToEntities")]
    public class AdaptTablesToEntities : SqlScriptMigration
    {
        /// <summary>
        /// The script first saves the session's UNIQUE_CHECKS and FOREIGN_KEY_CHECKS in user
        /// variables and turns both off, and its last two statements restore them. With foreign key
        /// checks off, MySQL does not check existing rows against the keys added again here.
        /// `model` is renamed before `fk_step_state1` is added, because that key references
        /// `script`. Each ON DELETE SET NULL key sits on a nullable column: deleting a method sets
        /// `step.method_id` to NULL. Deleting a step cascades to its child steps and its
        /// `parameter_value` rows. A `row` whose `data` still references it cannot be deleted,
        /// because `fk_data_row1` is NO ACTION.
        /// </summary>
        public override string SqlContent => @"SET @OLD_UNIQUE_CHECKS=@@UNIQUE_CHECKS, UNIQUE_CHECKS=0;
                                               SET @OLD_FOREIGN_KEY_CHECKS=@@FOREIGN_KEY_CHECKS, FOREIGN_KEY_CHECKS=0;

                                               RENAME TABLE `model` TO `script`;

                                               ALTER TABLE `step`
                                               DROP FOREIGN KEY `fk_step_method1`,
                                               DROP FOREIGN KEY `fk_step_step1`;

                                               ALTER TABLE `step`
                                               ADD COLUMN `run_until_passed` TINYINT(1) NOT NULL DEFAULT '0',
                                               ADD COLUMN `execute_children_cond` INT(11) NOT NULL DEFAULT '0',
                                               CHANGE COLUMN `method_id` `method_id` INT(11) NULL DEFAULT NULL;

                                               ALTER TABLE `step`
                                               ADD CONSTRAINT `fk_step_method1`
                                                   FOREIGN KEY (`method_id`) REFERENCES `method` (`id`)
                                                   ON DELETE SET NULL ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_step_step1`
                                                   FOREIGN KEY (`step_id_parent`) REFERENCES `step` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_step_state1`
                                                   FOREIGN KEY (`state_id`) REFERENCES `script` (`id`)
                                                   ON DELETE SET NULL ON UPDATE NO ACTION;

                                               RENAME TABLE `step_parameter_value` TO `parameter_value`;

                                               ALTER TABLE `parameter_value`
                                               DROP FOREIGN KEY `fk_step_has_method_parameter_method_parameter1`,
                                               DROP FOREIGN KEY `fk_step_has_method_parameter_step1`,
                                               DROP FOREIGN KEY `fk_step_parameter_value_data1`;

                                               ALTER TABLE `parameter_value`
                                               CHANGE COLUMN `data_table_source_id` `data_table_source_id` INT(11) NULL DEFAULT NULL;

                                               ALTER TABLE `parameter_value`
                                               ADD CONSTRAINT `fk_step_has_method_parameter_method_parameter1`
                                                   FOREIGN KEY (`method_parameter_id`) REFERENCES `method_parameter` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_step_has_method_parameter_step1`
                                                   FOREIGN KEY (`step_id`) REFERENCES `step` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_step_parameter_value_data1`
                                                   FOREIGN KEY (`data_id`) REFERENCES `data` (`id`)
                                                   ON DELETE SET NULL ON UPDATE NO ACTION;

                                               ALTER TABLE `column`
                                               DROP FOREIGN KEY `fk_column_data_table1`;

                                               ALTER TABLE `column`
                                               ADD COLUMN `is_key` TINYINT(1) NOT NULL DEFAULT '0',
                                               ADD COLUMN `position` INT(11) NOT NULL DEFAULT '0';

                                               ALTER TABLE `column`
                                               ADD CONSTRAINT `fk_column_data_table1`
                                                   FOREIGN KEY (`data_table_id`) REFERENCES `data_table` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION;

                                               ALTER TABLE `data`
                                               DROP FOREIGN KEY `fk_data_column1`,
                                               DROP FOREIGN KEY `fk_data_row1`;

                                               ALTER TABLE `data`
                                               ADD COLUMN `key_id` INT(11) NULL DEFAULT NULL,
                                               CHANGE COLUMN `row_id` `row_id` INT(11) NULL DEFAULT NULL;

                                               ALTER TABLE `data`
                                               ADD CONSTRAINT `fk_data_column1`
                                                   FOREIGN KEY (`column_id`) REFERENCES `column` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_data_row1`
                                                   FOREIGN KEY (`row_id`) REFERENCES `row` (`id`)
                                                   ON DELETE NO ACTION ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_data_key1`
                                                   FOREIGN KEY (`key_id`) REFERENCES `data` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION,
                                               ADD CONSTRAINT `fk_data_data_table1`
                                                   FOREIGN KEY (`data_table_id`) REFERENCES `data_table` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION;

                                               ALTER TABLE `data_table`
                                               ADD COLUMN `is_model_parameter` TINYINT(1) NOT NULL DEFAULT '0';

                                               ALTER TABLE `method`
                                               CHANGE COLUMN `revision` `revision` INT(11) NULL DEFAULT NULL;

                                               ALTER TABLE `method_parameter`
                                               DROP FOREIGN KEY `fk_test_parameter_test1`;

                                               ALTER TABLE `method_parameter`
                                               CHANGE COLUMN `parity` `parity` INT(11) NOT NULL;

                                               ALTER TABLE `method_parameter`
                                               ADD CONSTRAINT `fk_test_parameter_test1`
                                                   FOREIGN KEY (`method_id`) REFERENCES `method` (`id`)
                                                   ON DELETE CASCADE ON UPDATE NO ACTION;

                                               ALTER TABLE `user`
                                               CHANGE COLUMN `email` `email` VARCHAR(300) NULL DEFAULT NULL COMMENT 'Company email',
                                               ADD UNIQUE INDEX `name_UNIQUE` (`name` ASC);

                                               SET FOREIGN_KEY_CHECKS=@OLD_FOREIGN_KEY_CHECKS;
                                               SET UNIQUE_CHECKS=@OLD_UNIQUE_CHECKS;";
    }
}
