/*
 * Two enums: file types ending in a count member, and skill states 1-3.
 */
namespace Charstats
{
    internal enum eFileType
    {
        Errors = 0,
        Warnings,
        FullLog,
        nrOfTypes
    };

    public enum eSkillState
    {
        Untrained = 1,
        Trained = 2,
        Specialized = 3
    };
}
