/*
 * Lists the four actions on a favorites model: add or remove a category or field.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum FavoriteFieldsModelAction
    {
        AddCategory = 0,
        RemoveCategory = 1,
        AddField = 2,
        RemoveField = 3
    }
}
