/*
 * Strategy for autocomplete search: array sorting or Linq.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{


    public enum AutoCompleteSearchType
    {
        ArraySort, Linq
    };

}
