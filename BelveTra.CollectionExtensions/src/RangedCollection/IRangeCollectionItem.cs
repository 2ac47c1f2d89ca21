/*
 * Describes an item covering the numeric span from From to To, both writable.
 */
namespace BelveTra.CollectionExtensions.RangedCollection
{
  public interface IRangeCollectionItem
  {
    double From { get; set; }
    double To { get; set; }
  }
}
