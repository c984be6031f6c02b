using GALMEZA.Databases.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    /// <summary>
    /// Adds the method parameter's position and the step's state, which the next two migrations
    /// place other columns after.
    /// </summary>
    [DbContext(typeof(TestExecDbContext))]
    [Migration("20220331120000_AddParameterPositionAndStepState")]
    public class AddParameterPositionAndStepState : SqlScriptMigration
    {
        public override string SqlContent => @"ALTER TABLE `method_parameter`
                                               ADD COLUMN `position` INT(11) NOT NULL DEFAULT '0';

                                               ALTER TABLE `step`
                                               ADD COLUMN `state_id` INT(11) NULL DEFAULT NULL;";
    }
}
