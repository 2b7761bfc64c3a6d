/*
 * Holds two constants for a remote service: its base address and an RSA key in the .NET XML key
 * format. The key carries only a modulus and an exponent, with no private part.
 */
namespace DalvoLor;
internal static class ServerConfig {
    internal const string Url = "https://licensing.example";
    internal const string Key = "<RSAKeyValue><Modulus>thWZOqdBaIq6DmERScCJIHUitA9KfFINP98O5rLB4b6aSkgnl5RDTToUdxnFhtIXSc6hzxRf3I+IM/bScocNfdkqPyRgPUPI4+CREkzxRW9m2PacBI3kwOAbjs++PQOEjkc+gB+fqIMiwcTxlxhj+pU768LTg9gR2t+2IUTq1AiXATkBCc/ZjoQo/txUAeFlbGTZSso95zSUVTyasgzvbaWapmk4LwhUW2y5ONdpA7jmneiX3ybl67wGODDjTdnOwC8+KhUyHlKLDAprPw5O4l8afT8udbr+2mYU4ItEKsLi1K0aZddHCmIoOuZOveJNL9izU1AE354SjFOBu2bps6Gin7xe30F+59BEitA6Jm7vNoC3PVUmTzcPVFPoUeZqZB5b5SQVX+aWqKEpWq3aL0sEJVVeO8ua4n1PzdJcY6Nhr35wMeoAxCI7XV/8z7jft6d1PgOgG6m0eMxjTjTpqPwhRBxTAIiqp205OPeYYlQWl1NnRkNXoQS8wgvOHuHZ</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
}
