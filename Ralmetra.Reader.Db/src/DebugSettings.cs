namespace Ralmetra.Reader.Db
{
  using System;

  /// <summary>
  /// The public Boolean and enum properties are what SqlDebugSettings saves and loads by
  /// reflection, so adding a property of any other type breaks Save and Load.
  /// </summary>
  public abstract class DebugSettings
  {
    /// <summary>
    /// The enum is persisted as its integer value, so reordering ServerConfigType members changes
    /// what stored settings mean.
    /// </summary>
    private ServerConfigType _serverConfig;

    /// <summary>Jeżeli true, to preprocesor w silniku innerbrowsera, używa od drukowania różne kolory w komentarzach (tekst). Przydatne do sprawdzania, czy silnik działa dla wszystkich tekstów.</summary>
    public Boolean ShowDebugColors { get; set; }

    /// <summary>Jeżeli true, to wyświetla liczbę słów w tekście publikacji.</summary>
    public Boolean ShowWordNumbers { get; set; }

    /// <summary>Jeżeli true, to przy wyszukiwaniu wyświetla liczby słów.</summary>
    public Boolean ShowWordCount { get; set; }

    /// <summary>Jeżeli true, to pokazuje liczbę stron przy stopce renderowanego tekstu.</summary>
    public Boolean ShowDebugPages { get; set; }

    /// <summary>Jeżeli włączone, to wyświetlane teksty nie wykorzystują ustawień CSS.</summary>
    public Boolean IgnoreCss { get; set; }

    /// <summary>Jeżeli włączone, to wyświetlany kod HTML nie jest korygowany w celu uzyskania poprawności struktury dokumentu. Uwaga: jeżeli struktura dokumentu będzie niepoprawna, to cały mechanizm animacji stron/przerzucania kartek nie będzie działał prawidłowo.</summary>
    public Boolean IgnoreHtmlStructure { get; set; }

    /// <summary>Jeżeli włączone, to obrazki są ładowane dopiero, gdy są potrzebne.</summary>
    public Boolean UseLazyImages { get; set; }

    /// <summary>Jeżeli włączone, to dodatkowe informacje o pamięci są wyświetlane na ekranie.</summary>
    public Boolean ShowMemStat { get; set; }

    /// <summary>Jeżeli włączone, są wyświetlane informacje debugowe w okienku nad zawartością strony w trybie wyświetlania ebooków.</summary>
    public Boolean ShowEpubViewDebug { get; set; }

    ///<summary>Wybrany typ konfiguracji połączenia z serwerami.</summary>
    public ServerConfigType ServerConfig
    {
      get { return _serverConfig; }
      set { _serverConfig = value; }
    }

    /// <summary>Jeżeli włączone, to czas czytania strony jest pokazywany na ekranie.</summary>
    public Boolean ShowUnlimitedDebug { get; set; }

    /// <summary>
    /// Any new property here becomes a stored key named "SqlDebugSettings.PropertyName"; renaming
    /// one loses the old stored value.
    /// </summary>
    public Boolean EmulatePlay { get; set; }

    /// <summary>Jeżeli włączone, to wyłącza sprawdzanie, czy strona została przeczytana wystarczająco długo. Przydatne do testów swiping-u.</summary>
    public Boolean DisableMinPageSeconds { get; set; }

    /// <summary>Jeżeli włączone, to style pliku CSS dostarczanego w ebooku są ignorowane. W tym wypadku wyświetlenie zawartości strony może być bardzo dziwne.</summary>
    public Boolean DisableBookCss { get; set; }

    /// <summary>Jeżeli włączone, to style pliku CSS dostarczanego w aplikacji są ignorowane.</summary>
    public Boolean DisableApplicationCss { get; set; }

    /// <summary>Jeżeli włączone, to strony wyświetlane w ramach aplikacji są usuwane z pamięci (dispose) gdy ich widok jest usuwany z Activity (przydatne przy testach pamięci).</summary>    
    public Boolean AllowAutoDisposeRefs { get; set; }

    /// <summary>Jeżeli włączone, to rejestrowana jest w usłudze analytics aktywność aplikacji.</summary>    
    public Boolean SendDebugAnalytics { get; set; }

    public Boolean DontUseCustomProtocol { get; set; }

    public Boolean UseExternalViewer { get; set; }

    /// <summary>
    /// Implementations decide where the current switch values are written.
    /// </summary>
    public abstract void Save();
  }
}
