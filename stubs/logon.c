/*
 * Stand-in for the Windows sign-in host on Linux: the advapi32.dll LogonUser and DuplicateToken
 * and the kernel32.dll CloseHandle that GroupMembership calls. It is built as libadvapi32.so and
 * libkernel32.so beside the assemblies (logon.targets). LogonUser checks the password of the local
 * Unix account of that name; the token it gives back is the account's uid, which Mono's
 * WindowsIdentity takes as a token on Unix.
 */
#include <crypt.h>
#include <pwd.h>
#include <shadow.h>
#include <stdint.h>
#include <string.h>

int LogonUser(const char *user, const char *domain, const char *password, int logonType,
              int logonProvider, intptr_t *token)
{
    struct passwd *account;
    struct spwd *shadow;
    const char *hash;
    const char *given;

    if (user == NULL || password == NULL || (account = getpwnam(user)) == NULL)
        return 0;
    shadow = getspnam(user);
    hash = shadow != NULL ? shadow->sp_pwdp : account->pw_passwd;
    given = crypt(password, hash);
    if (given == NULL || strcmp(given, hash) != 0)
        return 0;
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int DuplicateToken(intptr_t existingToken, int impersonationLevel, intptr_t *duplicateToken)
{
    *duplicateToken = existingToken;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
