using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Security;
using Microsoft.IdentityModel.Tokens;
namespace Dalnonix.Cms.Service.V1.Authentication;
/// <summary>
/// This provider extracts Signing Credentials from the "oidc-signing" certificates, or from all
/// available certificates when "oidc-signing" is not found.
/// </summary>
/// <remarks>EPiServer uses "oidc-signing" for the certificate that specifically identify signing credentials.
/// Since the certificate thumbprint may vary by system, we can't
/// simply rely on passing the thumbprint as a configuration setting.
/// </remarks>
internal sealed class CertificateSigningCredentialsProvider : ISigningCredentialsProvider
{
    private readonly Lazy<IList<SigningCredentials>> _signingCredentials;

    public CertificateSigningCredentialsProvider(EPiServer.Security.ICertificateProvider certificateProvider)
    {
        _signingCredentials = new Lazy<IList<SigningCredentials>>(() => RetrieveCredentials(certificateProvider));
    }

    private static List<SigningCredentials> RetrieveCredentials(EPiServer.Security.ICertificateProvider certificateProvider)
    {
        var certs = certificateProvider.Get("oidc-signing");

        if (!certs.Any())
        {
            certs = certificateProvider.List(); // All certificates
        }

        var credentials = new System.Collections.Generic.List<SigningCredentials>();
        foreach (var cert in certs)
        {
            var key = new X509SecurityKey(cert);

            if (key.IsSupportedAlgorithm(SecurityAlgorithms.RsaSha256))
            {
                credentials.Add(new SigningCredentials(key, algorithm: SecurityAlgorithms.RsaSha256));
            }
            else if (key.IsSupportedAlgorithm(SecurityAlgorithms.HmacSha256))
            {
                credentials.Add(new SigningCredentials(key, algorithm: SecurityAlgorithms.HmacSha256));
            }
        }
        return credentials;
    }

    public ValueTask<IList<SigningCredentials>> GetSigningCredentialsAsync(CancellationToken cancellation = default)
    {
        return ValueTask.FromResult(_signingCredentials.Value);
    }
}
