/*
 * Declares a contract that upgrades a rule file DTO as a whole.
 */
namespace PigmentsCore.Domains.Rules
{
    interface IRuleMigrationManager
    {
        RuleFileDto Migrate(RuleFileDto dto);
    }
}
