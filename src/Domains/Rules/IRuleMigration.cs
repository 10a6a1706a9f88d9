/*
 * Declares a single rule-file migration step, keyed by its source version.
 */
namespace PigmentsCore.Domains.Rules
{
    interface IRuleMigration
    {
        int FromVersion { get; }
        RuleFileDto Migrate(RuleFileDto dto);
    }
}
