/*
 * Declares the two values of IRepository.Mode: Full and Read.
 */
#region Usings


#endregion
namespace BelveTra.Repository.Repositories
{
    public enum RepositoryMode
    {
        Full,
        Read
    }
}
