/*
 * Holds the player's fixed identity: a Guid, a namespace and a name. KeyPair parses an XML
 * template in the .NET RSAKeyValue format and overwrites the text of its Modulus and Exponent
 * elements with embedded Base64 strings, returning the resulting XML.
 */
namespace LorviVio.Player
{
	using System;
	using System.Xml;

	internal sealed class PlayerId
	{
		private const string mod0 = "wHE//FnJLwUXmcZAdCCecC211KlPHu7gH5GnXd7K+8FPQ71jZmHnZHviEprjH+ffciSH1iK4NbyvLhLB6yzZPLQXwReIuKpfucdoW1Wqn8Wq/IRlS4EEsCcjr4kT+8TNzGqEUr3EbqQSvXfjiIENkqVVh6K1yf4ayRghvId3Iy0=";
		private const string mod1 = "tLdOGK2bY2EwKFubc146ZcJfFsgDe26hwmw04H9T0HGFmFnCEyomUEi/EaC7NVYc4vxfSKtMktEqMcEpOyfTwLJlW88qRMhUPGDaSEGp4iA7ssBL4i9j2tbfjaaLRvy3ts3H8rGHb1f1P1SPLn5UX7zZySyD8wEtrk153jZnU0k=";
		private const string mod2 = "ytAwUgG9ktGXV/CdzAstWsKlj3GsuvyLbMzZIeKW0yHrMLhWzCrYUirAIqWtx+Qev+moRZbJk7SXCxQpcmJ8ZbXiQir9oKDPNhA9IgwGGXYjnq5erhvmB3upnDAyvgCAXIDrcT5xGOKHcrJzowzbWHiOSLOjJvtqAigHeqxEvCU=";
		private const string e = "AQAB";
		private const string keyPair = @"<RSAKeyValue><Modulus>0</Modulus><Exponent>0</Exponent></RSAKeyValue>";
		
		private static Guid id = new Guid("0D93322F-0C66-4c4c-8031-73E2CB816983");

		internal static string KeyPair
		{
			get 
			{ 
				XmlDocument d = new XmlDocument();
				d.LoadXml(keyPair);

				// Each call parses a new document, so callers get a fresh string.
				d.SelectSingleNode(@"RSAKeyValue/Modulus").FirstChild.Value = mod0;
				d.SelectSingleNode(@"RSAKeyValue/Exponent").FirstChild.Value = e;

				return d.InnerXml;
			}
		}
		
		internal static Guid Id
		{
			get 
			{
				return PlayerId.id;
			}
		}
		
		internal static string NameSpace
		{
			get
			{
				return "LorviVio";
			}
		}
		
		internal static string Name
		{
			get
			{
				return "Player";
			}
		}

        /// <summary>
        /// Guid.ToString gives the hyphenated form without braces, so text in braces or without
        /// hyphens does not match; letter case is ignored.
        /// </summary>
        internal static bool Is(string guid)
        {
            return (System.Collections.CaseInsensitiveComparer.Default.Compare(id.ToString(), guid) == 0);
        }

        internal static bool Is(Guid guid)
        {
            return id.Equals(guid);
        }
	}
}
