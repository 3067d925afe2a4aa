using System.Collections.Generic;

/// <summary>
/// Called when a dialog closes, with its args (GenericDialog puts the chosen button in "choice").
/// </summary>
public delegate void DialogCallbackDelegate(Dictionary<string, object> args);
