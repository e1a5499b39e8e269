/*
 * Holds an ad network's id and its map of secret arguments.
 */
using System.Collections.Generic;

public class AdNetworkSecretsDefinition {
    public string id = string.Empty;
    public System.Collections.Generic.Dictionary<string, object> arguments = new System.Collections.Generic.Dictionary<string, object>();
    public AdNetworkSecretsDefinition() { }

    /// <summary>
    /// Builds a new dictionary, so adding or removing entries on the copy leaves the original's map
    /// unchanged; a null original keeps the empty defaults.
    /// </summary>
    public AdNetworkSecretsDefinition(AdNetworkSecretsDefinition original) {
        if (original != null) {
            id = original.id;
            arguments = new System.Collections.Generic.Dictionary<string, object>(original.arguments);
        }
    }
}
