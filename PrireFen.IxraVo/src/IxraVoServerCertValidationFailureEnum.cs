/*
 * Each flag uses its own bit and flags combine with |, so REVOKED | EXPIRED_OR_NOT_YET_VALID is
 * 24; NONE is 0 and APPLICATION_DEFINED_FAILURE is bit 27.
 */
using System;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace PrireFen.IxraVo
{
	[Flags]
	public enum IxraVoServerCertValidationFailureEnum
	{
		NONE = 0,
		UNTRUSTED_DOMAIN = 1,
		ISSUER_NOT_RECOGNIZED = 2,
		ISSUER_SIGNATURE_INVALID = 4,
		REVOKED = 8,
		EXPIRED_OR_NOT_YET_VALID = 16,
		ISSUER_DOES_NOT_MATCH_EXPECTED_TRUSTED_CA = 32,
		COMMON_NAME_INVALID = 64,
		NOT_FOR_SPECIFIED_HOST = 128,
		KEY_USAGE_INVALID = 256,
		APPLICATION_DEFINED_FAILURE = 134217728
	}
}
