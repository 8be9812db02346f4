/* Stand-in for the Windows DLL functions (user32, shlwapi, secur32, kernel32, netapi32) the DalnoVik library calls on the
   program's path, for Mono through DalnoVik.dll.config. The domain answers come from USERDNSDOMAIN, USERDOMAIN, USERNAME
   and COMPUTERNAME. Errors go to errno, which Mono hands on as the last Win32 error. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar;

typedef struct
{
	wchar *NetbiosDomainName;
	wchar *DnsDomainName;
	uint32_t Flags, ParentIndex, TrustType, TrustAttributes;
	void *DomainSid;
	unsigned char DomainGuid[16];
} DS_DOMAIN_TRUSTSW;

static const char *env(const char *name)
{
	const char *v = getenv(name);
	return v ? v : "";
}

/* Copies s into a size-character buffer; size comes back as the length (plus one if withNull), or as the needed size. */
static int put(const char *s, void *buf, uint32_t *size, int wide, int err, int withNull)
{
	uint32_t n = strlen(s), i;
	if (n + 1 > *size)
	{
		*size = n + 1;
		errno = err;
		return 0;
	}
	for (i = 0; i <= n; i++)
		if (wide)
			((wchar *)buf)[i] = (unsigned char)s[i];
		else
			((char *)buf)[i] = s[i];
	*size = n + withNull;
	return 1;
}

int LockWindowUpdate(void *hwnd)
{
	return 1;
}

int SHAutoComplete(void *hwnd, uint32_t flags)
{
	return 0;
}

/* NameDnsDomain (12): "dns.domain\user". */
int GetUserNameExW(int format, wchar *buf, uint32_t *size)
{
	char s[512];
	if (format != 12 || !*env("USERDNSDOMAIN"))
	{
		errno = 1332; /* ERROR_NONE_MAPPED */
		return 0;
	}
	snprintf(s, sizeof s, "%s\\%s", env("USERDNSDOMAIN"), env("USERNAME"));
	return put(s, buf, size, 1, 234, 0); /* ERROR_MORE_DATA */
}

/* Bound as the A entry: the library's import has the default (ANSI) CharSet. */
int GetComputerNameExA(int format, char *buf, uint32_t *size)
{
	char s[512];
	if (format == 0)
		snprintf(s, sizeof s, "%s", env("COMPUTERNAME"));
	else if (format == 2)
		snprintf(s, sizeof s, "%s", env("USERDNSDOMAIN"));
	else
	{
		errno = 87; /* ERROR_INVALID_PARAMETER */
		return 0;
	}
	return put(s, buf, size, 0, 234, 0);
}

/* The one domain, flagged in forest, tree root, primary and native mode, if the caller's flags ask for any of those. */
uint32_t DsEnumerateDomainTrustsW(wchar *server, uint32_t flags, DS_DOMAIN_TRUSTSW **domains, uint32_t *count)
{
	const char *nb = env("USERDOMAIN"), *dns = env("USERDNSDOMAIN");
	uint32_t nbLen = strlen(nb) + 1, dnsLen = strlen(dns) + 1;
	DS_DOMAIN_TRUSTSW *t;
	if (!*dns)
		return 1355; /* ERROR_NO_SUCH_DOMAIN */
	t = calloc(1, sizeof *t + 2 * (nbLen + dnsLen));
	t->NetbiosDomainName = (wchar *)(t + 1);
	t->DnsDomainName = t->NetbiosDomainName + nbLen;
	put(nb, t->NetbiosDomainName, &nbLen, 1, 0, 0);
	put(dns, t->DnsDomainName, &dnsLen, 1, 0, 0);
	t->Flags = 0x1D;
	t->TrustType = 2; /* TRUST_TYPE_UPLEVEL */
	*domains = t;
	*count = (flags & t->Flags) ? 1 : 0;
	return 0;
}

uint32_t NetApiBufferFree(void *buf)
{
	free(buf);
	return 0;
}

/* Domain names only: DN "DC=example,DC=test" (1), NT4 "EXAMPLE\" (2), canonical "example.test/" (7). */
int TranslateNameW(const wchar *name, int from, int to, wchar *buf, uint32_t *size)
{
	char in[512], dns[512] = "", out[1300] = "", *p, *part, *save;
	int i;
	for (i = 0; name[i] && i < 511; i++)
		in[i] = (char)name[i];
	in[i] = 0;
	p = *in ? in + strlen(in) - 1 : in;
	if (from == 1)
	{
		for (part = strtok_r(in, ",", &save); part; part = strtok_r(NULL, ",", &save))
		{
			if (strncasecmp(part, "DC=", 3))
				break;
			strcat(strcat(dns, *dns ? "." : ""), part + 3);
		}
		if (part)
			*dns = 0;
	}
	else if (from == 2 && *p == '\\')
	{
		*p = 0;
		if (!strcasecmp(in, env("USERDOMAIN")))
			snprintf(dns, sizeof dns, "%s", env("USERDNSDOMAIN"));
	}
	else if (from == 7 && *p == '/')
	{
		*p = 0;
		snprintf(dns, sizeof dns, "%s", in);
	}
	if (!*dns)
	{
		errno = 1332; /* ERROR_NONE_MAPPED */
		return 0;
	}
	if (to == 1)
		for (part = strtok_r(dns, ".", &save); part; part = strtok_r(NULL, ".", &save))
			strcat(strcat(strcat(out, *out ? "," : ""), "DC="), part);
	else if (to == 2 && !strcasecmp(dns, env("USERDNSDOMAIN")))
		snprintf(out, sizeof out, "%s\\", env("USERDOMAIN"));
	else if (to == 7)
		snprintf(out, sizeof out, "%s/", dns);
	if (!*out)
	{
		errno = 1332;
		return 0;
	}
	return put(out, buf, size, 1, 122, 1); /* ERROR_INSUFFICIENT_BUFFER */
}
