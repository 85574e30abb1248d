#!/usr/bin/env bash
# Stand-in Windows accounts and groups for tries and tests; run once as root.
# Makes, if missing, the Unix account ctiadmin with the password ctiadmin-pw, and the Unix group
# "BUILTIN\CTI Power Users" (which Mono's WindowsPrincipal finds by that literal name) holding
# ctiadmin and the user named as the argument (default: the user behind sudo, else root).
set -eu
member=${1:-${SUDO_USER:-root}}
group='BUILTIN\CTI Power Users'

id ctiadmin >/dev/null 2>&1 || useradd -M -s /usr/sbin/nologin ctiadmin
usermod -p "$(openssl passwd -6 ctiadmin-pw)" ctiadmin

if ! grep -qF "$group:" /etc/group; then
    gid=$(awk -F: '$3 >= 2000 && $3 < 60000 { print $3 }' /etc/group | sort -n | tail -n 1)
    echo "$group:x:$(( ${gid:-1999} + 1 )):ctiadmin,$member" >> /etc/group
fi
