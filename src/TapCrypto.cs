using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The link's encryption. The server sends the AES key text RSA-encrypted (OAEP, SHA-1) with the
/// public half of one of the pairs below, named by its index n; every other frame is base64 of a
/// random 16-byte IV followed by AES-256-CBC of the UTF-8 text.
/// </summary>
public static class TapCrypto {

	// Private keys, indexed by the n of the key frame.
	private static readonly string[] privateKeys = {
@"-----BEGIN PRIVATE KEY-----
MIIEvAIBADANBgkqhkiG9w0BAQEFAASCBKYwggSiAgEAAoIBAQDZbCvHMNBj4NA4
oIq0ZMoeVChHJpcBLKP2yoMTZCjgKmio/VVVLaJUgAVc8AG367ed/OXfXv9GsQPR
KKyVJcv3s0OtrVBd7sFm4fqzHabgSC2OxUN3WVoJ17qleYjI6SP7l5WeCwR8Tja0
Mr62hLbO9MgDJn9MBYbJXTMRAxA172E2Rs+c2CRM6SK6YvbXviYimjthkh012EQI
Sf8t1ieoHUsUqdTzHhxPxQQBhuB3cqdWxYWn542Q0iS3QhQvUEBUVZBhZ5p2EFJv
W+RgqgQHrSHpBdAcmzKEXiljczEVlMmttXmUUL/RSwuuac5dibykiDwtbFUP1YBu
VDJsSjnPAgMBAAECggEAGSOGLkpJFftE5/87+l6a9gXCAHQISqT4Mk04+ZF/nmeY
4U0lRCt6FO4WcKf5cuQIv3YhuAF6X5iQ+eqLhdUwb6vk+9xJqgq0hupC+9nGVTFT
Pyo0wkRtAi1U0dQrChvWwrzEmljoxFygu5YQcfcHUgeAZsjZOBd9faPOhz2E7s9P
oN7U/z432+QkOkEsMonwL9t5ZxFA/xValAziHb79YOlpz+vh+1mcjPFitGyQ85OX
5bAU+g61AbNbf1J8F0X4CZX61z5n9tVpszXGXL3WQLoqJRfWVKyB29CCk5D+P3ql
ROcWgZiSDAoa0o+Eo+mCs6p8BoUiK66k9Yz9jEALoQKBgQD2a8Mm3LEgutfAFHtp
4arbfbGc3dOdrQC9RbQiPK/vOAnl3yWStaOprh3jq/nPnt61MuM4iaZ7v7I6jUdv
HzfPIr4lBtxQE1dfpvoB5uDa/V1sEwAwo/VxvaWYlBaEkdQKaQ/lW/3fO2SUMA54
RkLEBbFmTMRl1qgVRPO1OyeBIQKBgQDh39Ve7fTf7K1c9XyTEawoV9u4w3kJIFXf
u+5jlazHYde94Z+x3002zDker2huVstWA4T3fMJkufywHdnk1rpTYJWy5rCMLB1J
UR/4HS0twEJWCDnWyuaRJYHOG+GFDjzyTC99QeYjTkFzzjYQxJ537izX+NcS7DB8
+elpxlcs7wKBgG0+bO/HmwcFjixraCMSlmpkGN+QQAaA8fj289rRyLVmxIySFtgp
inro4/tQ/Jict+LgwncIHzRxUZQ/mdGbp2Q+5MkJd5ZQXMXdAqzhLAIpnMcSzVzC
80cPamBwFmODOtu6o/9sfun+LKK9g0yy6Vp5o6HUmqUDOtTjEp/fr63BAoGAdTdN
aVgfjd0rEmSq4z92kfEWK0n1k9Dd/59tVOyln0qdRQLDdvElBtzwf4YTsb8FAnwN
EsoBr3f9NAApxWHRi9dBmHezAusZv6SD7KRnf6iYREE8ksT05joKpMU/QWdkJXF3
6465OXUw7kIDOKxweFh3mRSfuEgt2Y1vnd65+q0CgYAbG41qWxRje9JCGsvyj1GT
RPzsp10bTDLn/ql1KcnIlzlLMZBvWJDcGLvn7BOFFEop4p9+0xMwNjfWBCqDF0/n
0r7mNJN498SGw0cQ8RhP87r/3ZR0v7ZT+QDVhCSAdj8gs0YM2fO8kOvFXSmZeIhv
QvI1WOSc63vM0dzQLTQjiw==
-----END PRIVATE KEY-----"
	};

	public static string RsaDecrypt(string payload, int n) {
		using (RSA rsa = RSA.Create()) {
			rsa.ImportFromPem(privateKeys[n]);
			return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(payload), RSAEncryptionPadding.OaepSHA1));
		}
	}

	public static string AesEncrypt(string text, string key, bool hashKey) {
		using (Aes aes = Aes.Create()) {
			aes.Key = KeyBytes(key, hashKey);
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
			byte[] output = new byte[aes.IV.Length + cipher.Length];
			aes.IV.CopyTo(output, 0);
			cipher.CopyTo(output, aes.IV.Length);
			return Convert.ToBase64String(output);
		}
	}

	public static string AesDecrypt(string text, string key, bool hashKey) {
		byte[] input = Convert.FromBase64String(text);
		using (Aes aes = Aes.Create()) {
			aes.Key = KeyBytes(key, hashKey);
			return Encoding.UTF8.GetString(aes.DecryptCbc(input.AsSpan(16), input.AsSpan(0, 16)));
		}
	}

	// With hashKey the AES key is the SHA-256 of the key text, otherwise the text's own bytes.
	private static byte[] KeyBytes(string key, bool hashKey) {
		byte[] bytes = Encoding.UTF8.GetBytes(key);
		return hashKey ? SHA256.HashData(bytes) : bytes;
	}
}
