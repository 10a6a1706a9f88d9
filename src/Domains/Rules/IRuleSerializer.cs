/*
 * Declares an internal contract for loading and saving rule files by path.
 */
namespace PigmentsCore.Domains.Rules
{
    internal interface IRuleSerializer
    {
       RuleFileDto Load(string path);
       void Save(string path, RuleFileDto dto);
    }
}
