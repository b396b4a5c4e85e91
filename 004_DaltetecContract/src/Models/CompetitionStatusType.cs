/*
 * Lists the stages a competition can be in, from New through Completed.
 */
namespace Daltetec.Contract.Models
{
    public enum CompetitionStatusType
    {
        New,
        Generating,
        Generated,
        Completed
    }
}
