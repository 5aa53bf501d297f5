/*
 * Builds an in-memory lookup of embedded resource values, grouped by culture name, from one
 * assembly. The constructor scans the assembly's manifest resource names and picks a language for
 * each name that fits RESOURCE_PATTERN. It loads that resource set through a ResourceManager and
 * copies every entry into a dictionary keyed by that language. GetObject and GetString then read
 * only from those copies, never from the assembly. ReleaseAllResources empties the copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace MinoTia.aFine.Utils {
  public class AFineResourceManager{
 
    private Assembly _loadedAssembly = null;

    /// <summary>
    /// Culture name such as "ro-RO", mapped to the key/value entries copied from one resource set.
    /// </summary>
    private Dictionary<String, Dictionary<String, Object>> _resources = new Dictionary<string, Dictionary<string, object>>();

    public AFineResourceManager(Assembly resourceAssembly) {

      if (resourceAssembly == null) {

        throw new ArgumentNullException("resourceAssembly");

      }

      _loadedAssembly = resourceAssembly;

      String[] _manifestResourceNameArray = _loadedAssembly.GetManifestResourceNames();



      String _supportedLanguagesStr = aFineConstants.SUPPORTED_LANGUAGES;



      String[] _supportedLanguagesArray = _supportedLanguagesStr.Split(';');





      Regex matcher = new Regex(aFineConstants.RESOURCE_PATTERN);



      foreach (String _manifestResourceName in _manifestResourceNameArray) {



        if (matcher.IsMatch(_manifestResourceName)) {



          String _foundLang = null;



          // The language is the first SUPPORTED_LANGUAGES entry found anywhere in the name, and
          // the empty entry left by the trailing ';' is skipped. For example,
          // "X.Resources_ro-RO.resources" gives "ro-RO", and a name containing no listed code
          // falls back to DEFAULT_LANG.
          foreach (String _supportedLang in _supportedLanguagesArray) {

            if (!String.IsNullOrEmpty(_supportedLang) && _manifestResourceName.Contains(_supportedLang)) {

              _foundLang = _supportedLang;

              break;

            }

          }



          if (_foundLang == null) {

            _foundLang = aFineConstants.DEFAULT_LANG; 

          }



          CultureInfo _culture = new CultureInfo(_foundLang);



          // The pattern guarantees the name ends in ".resources", so the index is found. The base
          // name is everything before the first occurrence, e.g. "X.Resources_ro-RO".
          int _terminationIndex = _manifestResourceName.IndexOf(".resources");



          String _containerName = _manifestResourceName.Substring(0, _terminationIndex);



          ResourceManager _rm = new ResourceManager(_containerName, _loadedAssembly);



          // With tryParents true, the returned set can come from a parent culture; whatever comes
          // back is still stored under _foundLang.
          ResourceSet _rs = _rm.GetResourceSet(_culture, true, true);



          if (_rs != null) {

            this.AddDictionary(_foundLang, _rs);

          }

          // The entries have already been copied into _resources, so the manager's cached sets are
          // no longer needed.
          _rm.ReleaseAllResources();



        }



      }



    }



    /// <summary>
    /// Replaces rather than merges: a second resource set for the same language discards the first,
    /// so the last matching manifest name processed wins.
    /// </summary>
    private void AddDictionary(String language, ResourceSet rs) {

      Dictionary<String, Object> data = new Dictionary<string, object>();

      if (!_resources.ContainsKey(language)) {

        _resources.Add(language, data);

      }

      else {

        _resources[language] = data;

      }

      data.Clear();



      IDictionaryEnumerator _reader = rs.GetEnumerator();

      while(_reader.MoveNext()) {

        data.Add(_reader.Key.ToString(), _reader.Value);

      }



    }



    /// <summary>
    /// Besides the ArgumentExceptions from GetObject, this throws NullReferenceException when the
    /// stored value is null.
    /// </summary>
    public String GetString(String name, CultureInfo culture) {

      return GetObject(name, culture).ToString();

    }



    public Object GetObject(String name, CultureInfo culture) {



      String _culture = null;

      

      if (culture == null) {

        culture = Thread.CurrentThread.CurrentUICulture;

      }



      _culture = culture.ToString();



      // The exact culture name is looked up, with no fallback to parent cultures, so "ro" or
      // "en-GB" throw unless a dictionary was stored under exactly that name.
      if (!_resources.ContainsKey(_culture)) {

        throw new ArgumentException("There are no resources for " + _culture + " language");

      }



      if (!_resources[_culture].ContainsKey(name)) {

        throw new ArgumentException("Resource " + _culture + " does not contain the " + name + " key");

      }

      return _resources[_culture][name];

    }



    /// <summary>
    /// Nothing reloads the resources afterwards, so every later GetObject or GetString call throws
    /// for any culture.
    /// </summary>
    public void ReleaseAllResources() {

      if (_resources != null) {



        IDictionaryEnumerator _reader = _resources.GetEnumerator();

        while (_reader.MoveNext()) {

          (_reader.Value as Dictionary<String, object>).Clear();



        }



        _resources.Clear();

      }

    }



  }

}
