/*
 * Declares a two-test filter contract for MVVM Light observable items.
 */
using GalaSoft.MvvmLight;

namespace App {
  public interface IFilter<T> where T : ObservableObject {
    bool Matches(T item);
    bool Excludes(T item);
  }
}
