/*
 * Empty common base for list-item view models.
 */
namespace ralrovio
{
    public class ItemVM : BaseViewModel
    {
    }
}
