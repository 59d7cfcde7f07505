/*
 * Gives the form DTOs a common nullable Id that generic form code can read.
 */
namespace mivalix.RenmeNex.App.Models;

public interface IHasIdProperty
{
    int? Id { get; set; }
}
