/*
 * Makes repeated key-column values within each data table distinct by running a one-off stored
 * procedure when the migration is applied. Up sends one SQL batch that creates the procedure,
 * calls it and then drops it, so only the changed `data` rows remain afterwards. The procedure
 * walks the data tables one at a time and copies the values of each table's key column into
 * scratch tables. For each value that appears more than once, the row with the lowest id keeps it,
 * and every other row gets a space and the first free number appended. Down does nothing, so
 * rolling back leaves the renamed values in place.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace GALMEZA.TestExecutive.DB.Migrations
{
    public partial class EnsureNonRepeatedRowsForDTRowKeys : Migration
    {
        /// <summary>
        /// Inside the procedure, repeated_names holds each value seen more than once together with
        /// its lowest id, which keeps its value. data_id_change numbers every other id carrying
        /// such a value, in id order, so the inner loop can walk them by index. exact_name_id is
        /// set to NULL before each SELECT INTO because a SELECT INTO that finds no row leaves the
        /// variable unchanged; without the reset, one taken suffix would keep the search loop
        /// running forever. A table without repeats only truncates data_temp, since the other two
        /// scratch tables were emptied at the end of the previous pass.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Data tables are numbered from 1 in id order through the @cur_idx session counter,
            // which the joined SELECT @cur_idx := 0 resets before each numbering. With no data
            // tables, MIN and MAX give NULL and the outer loop never runs. Per table, only rows of
            // one column whose is_key is set are taken, so a table without such a column is
            // skipped. Example: with A (id 5), A (id 7), A (id 9) and A 1 (id 3), id 5 stays A. Id
            // 7 becomes A 2 because A 1 is taken. Id 9 becomes A 3, since each rename is written
            // back to data_temp before the next search.
            migrationBuilder.Sql(@" CREATE PROCEDURE DATANAMEVALIDATIONPROCEDURE ()
                                    BEGIN
                                        leaveblock:BEGIN

	                                    DECLARE current_data_table_id INT DEFAULT 0;

                                        DECLARE min_data_table_idx INT DEFAULT 0;
                                        DECLARE max_data_table_idx INT DEFAULT 0;
                                        DECLARE i INT DEFAULT 0;

	                                    DECLARE cur_idx INT DEFAULT 0;

	                                    DECLARE j INT DEFAULT 0;
	                                    DECLARE max_data_temp_idx INT DEFAULT 0;

	                                    DECLARE current_data_id INT DEFAULT 0;
                                        DECLARE testable_name VARCHAR(300) DEFAULT '';
                                        DECLARE testable_name_i VARCHAR(300) DEFAULT '';
                                        DECLARE exact_name_id INT DEFAULT 0;
                                        DECLARE data_idx INT DEFAULT 1;
	                                    DECLARE need_check TINYINT(1) DEFAULT 0;
    
                                        CREATE TEMPORARY TABLE `data_table_temp`
                                        (
		                                    Idx INT NOT NULL,
                                            Data_table_id INT NOT NULL
                                        );
    
                                        CREATE TEMPORARY TABLE `data_temp`
                                        (
                                            Data_id INT NOT NULL,
                                            Name VARCHAR(300) NOT NULL,
                                            PRIMARY KEY (`Data_id`)
                                        );

                                        CREATE TEMPORARY TABLE `repeated_names`
                                        (
                                            First_Id INT NOT NULL,
                                            Name VARCHAR(300) NOT NULL
                                        );

                                        CREATE TEMPORARY TABLE `data_id_change`
                                        (
                                            Idx INT NOT NULL,
                                            Data_id INT NOT NULL
                                        );
    
                                        SET cur_idx = 0;
    
                                        INSERT INTO `data_table_temp` (Idx, Data_table_id)
                                        SELECT @cur_idx := @cur_idx + 1 AS idx,
	                                    `id` 
                                        FROM `data_table` 
                                        JOIN (SELECT @cur_idx := 0) r
                                        ORDER BY `id`;

	                                    SELECT MIN(Idx), MAX(Idx)
                                        INTO min_data_table_idx, max_data_table_idx
                                        FROM `data_table_temp`;
    
                                        SET i = min_data_table_idx;

	                                    SET cur_idx = 0;

                                        loop_l: WHILE i <= max_data_table_idx DO
    
		                                    SELECT `data_table_id` 
                                            INTO current_data_table_id
                                            FROM `data_table_temp`
                                            WHERE `Idx` = i;
    
                                            INSERT INTO `data_temp` (Data_id, Name)
                                            SELECT d.`id`,
                                            d.`value`
                                            FROM `data` d
                                            INNER JOIN (SELECT `id` 
			                                            FROM `column` 
                                                        WHERE `is_key` <> 0 AND `data_table_id` = current_data_table_id
                                                        LIMIT 1) c
                                            ON d.`column_id` = c.`id`
                                            WHERE d.`data_table_id`= current_data_table_id;

                                            INSERT INTO `repeated_names` (First_Id, Name)
                                            SELECT MIN(`data_id`),
                                            `Name`
                                            FROM `data_temp`
                                            GROUP BY `Name` 
                                            HAVING COUNT(`data_id`) > 1;
        
                                            IF(SELECT COUNT(*) FROM `repeated_names`) = 0 THEN
			                                    TRUNCATE `data_temp`;		
                                                SET i = i + 1;
			                                    ITERATE loop_l;
                                            END IF;
        
                                            SET cur_idx = 0;

                                            INSERT INTO `data_id_change` (Idx, Data_id)
                                            SELECT 
                                            @cur_idx := @cur_idx + 1 AS idx,
                                            d.`data_id`
                                            FROM `data_temp` d
                                            JOIN (SELECT @cur_idx := 0) r
                                            WHERE `name` IN (SELECT `Name` 
						                                     FROM `repeated_names`) 
                                            AND `data_id` NOT IN (SELECT `First_id` 
							                                      FROM `repeated_names`)
		                                    ORDER BY `data_id`;
        
                                            SELECT MIN(`Idx`), MAX(`Idx`) 
                                            INTO j, max_data_temp_idx 
                                            FROM `data_id_change`;

                                            WHILE j <= max_data_temp_idx DO
                                                SET need_check = 1;
                                                SET data_idx = 1;
            
                                                SELECT `Data_id` 
                                                INTO current_data_id
                                                FROM `data_id_change` d
                                                WHERE d.`Idx` = j LIMIT 1;
            
                                                SELECT `name`
                                                INTO testable_name
                                                FROM `data_temp`
                                                WHERE `data_id` = current_data_id 
                                                LIMIT 1;
            
                                                SET exact_name_id = NULL;
            
                                                WHILE need_check <> 0 DO
                                                    SET testable_name_i = CONCAT(testable_name, ' ', data_idx);
                
			                                        SELECT `data_id` 
                                                    INTO exact_name_id 
                                                    FROM `data_temp` 
                                                    WHERE `name` = testable_name_i 
                                                    LIMIT 1;
                
                                                    IF exact_name_id IS NULL THEN
					                                    SET need_check = 0;
				                                    ELSE
					                                    SET exact_name_id = NULL;
                                                    END IF;
                
                                                    SET data_idx = data_idx + 1;
                                                END WHILE;
            
                                                UPDATE `data_temp` to_update
                                                SET `Name` = testable_name_i
                                                WHERE `data_id` = current_data_id;
            
                                                UPDATE `data` to_update
                                                SET `value` = testable_name_i
                                                WHERE `id` = current_data_id;

                                                SET j = j + 1;
                                            END WHILE;

                                            SET i = i + 1;
                                            TRUNCATE TABLE `data_temp`;
                                            TRUNCATE TABLE `repeated_names`;
                                            TRUNCATE TABLE `data_id_change`;

                                        END WHILE;

	                                    DROP TABLE IF EXISTS `data_table_temp`;
	                                    DROP TABLE IF EXISTS `data_temp`;
	                                    DROP TABLE IF EXISTS `repeated_names`;
	                                    DROP TABLE IF EXISTS `data_id_change`;

                                        END leaveblock;
                                    END;

                                    CALL DATANAMEVALIDATIONPROCEDURE();
                                    DROP PROCEDURE IF EXISTS DATANAMEVALIDATIONPROCEDURE;");
        }

        /// <summary>
        /// Left empty: the procedure does not save the values it replaces, so reverting this
        /// migration leaves the suffixed values in the data table as they are, and applying it
        /// again only renames values that still repeat.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
