#!/usr/bin/env bash
# Stand-in directory server for the directory connectors (Active Directory / AD LDS are not to be had
# here): installs Debian's slapd (OpenLDAP) when missing, configures the domain dc=example,dc=local
# (admin cn=admin,dc=example,dc=local / password "secret"), starts it on ldap://127.0.0.1:389 and
# loads adschema.ldif (AD-like attributes and classes), rootdse.ldif and example.ldif; the memberof
# overlay keeps memberOf, the back link of a group's member.
# Idempotent; run as root with no input. "--reset" reloads the example entries from scratch.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
suffix="dc=example,dc=local"
admin="cn=admin,$suffix"
password="secret"
url="ldap://127.0.0.1:389"

preseed() {
  debconf-set-selections <<SEL
slapd slapd/no_configuration boolean false
slapd slapd/domain string example.local
slapd shared/organization string Example
slapd slapd/password1 password $password
slapd slapd/password2 password $password
slapd slapd/backend select MDB
slapd slapd/purge_database boolean true
slapd slapd/move_old_database boolean true
SEL
}

running() { ldapsearch -x -H "$url" -s base -b "" namingContexts >/dev/null 2>&1; }

start() {
  mkdir -p /var/run/slapd && chown openldap:openldap /var/run/slapd
  slapd -h "$url/ ldapi:///" -u openldap -g openldap
  for _ in $(seq 1 50); do running && return 0; sleep 0.2; done
  echo "slapd did not start" >&2; return 1
}

stop() {
  local pid
  pid="$(cat /var/run/slapd/slapd.pid 2>/dev/null || true)"
  if [ -n "$pid" ]; then kill "$pid" 2>/dev/null || true; fi
  for _ in $(seq 1 50); do running || return 0; sleep 0.2; done
}

export DEBIAN_FRONTEND=noninteractive
if ! command -v slapd >/dev/null 2>&1 || ! command -v ldapadd >/dev/null 2>&1; then
  preseed
  apt-get update -q
  apt-get install -y -q slapd ldap-utils
fi

running || start

# The domain and the admin password: reconfigure when they are not ours.
if ! ldapsearch -x -H "$url" -D "$admin" -w "$password" -s base -b "$suffix" dn >/dev/null 2>&1; then
  stop
  preseed
  dpkg-reconfigure -f noninteractive slapd
  running || start
fi

# AD-like schema: added, or its definitions replaced by the file's (a later version of it)
schema_dn="$(ldapsearch -Q -LLL -o ldif-wrap=no -Y EXTERNAL -H ldapi:/// -b cn=schema,cn=config "(cn=*adlike)" dn 2>/dev/null | sed -n 's/^dn: //p')"
if [ -z "$schema_dn" ]; then
  ldapadd -Q -Y EXTERNAL -H ldapi:/// -f "$here/adschema.ldif" >/dev/null
else
  { echo "dn: $schema_dn"; echo "changetype: modify"
    echo "replace: olcAttributeTypes"; grep "^olcAttributeTypes:" "$here/adschema.ldif"; echo "-"
    echo "replace: olcObjectClasses"; grep "^olcObjectClasses:" "$here/adschema.ldif"; echo "-"
  } | ldapmodify -Q -Y EXTERNAL -H ldapi:/// >/dev/null
fi

# Back links: an entry's memberOf lists the groups whose member holds it (slapd's memberof overlay)
if ! ldapsearch -Q -LLL -Y EXTERNAL -H ldapi:/// -b cn=config "(objectClass=olcModuleList)" olcModuleLoad 2>/dev/null | grep -q "}memberof"; then
  printf 'dn: cn=module{0},cn=config\nchangetype: modify\nadd: olcModuleLoad\nolcModuleLoad: memberof\n' | ldapmodify -Q -Y EXTERNAL -H ldapi:/// >/dev/null
fi
if ! ldapsearch -Q -LLL -Y EXTERNAL -H ldapi:/// -b cn=config "(olcOverlay=*memberof)" dn 2>/dev/null | grep -q "^dn:"; then
  ldapadd -Q -Y EXTERNAL -H ldapi:/// >/dev/null <<MOD
dn: olcOverlay=memberof,olcDatabase={1}mdb,cn=config
objectClass: olcOverlayConfig
objectClass: olcMemberOf
olcOverlay: memberof
olcMemberOfGroupOC: group
MOD
fi

# RootDSE additions
install -m 0644 "$here/rootdse.ldif" /etc/ldap/adlike-rootdse.ldif
if ! ldapsearch -Q -LLL -Y EXTERNAL -H ldapi:/// -s base -b cn=config olcRootDSE 2>/dev/null | grep -q adlike-rootdse; then
  ldapmodify -Q -Y EXTERNAL -H ldapi:/// >/dev/null <<MOD
dn: cn=config
changetype: modify
add: olcRootDSE
olcRootDSE: /etc/ldap/adlike-rootdse.ldif
MOD
else
  # slapd reads the file when the attribute is set: set it again so that changes to the file apply
  ldapmodify -Q -Y EXTERNAL -H ldapi:/// >/dev/null <<MOD
dn: cn=config
changetype: modify
delete: olcRootDSE
-
add: olcRootDSE
olcRootDSE: /etc/ldap/adlike-rootdse.ldif
MOD
fi

# Example entries: the suffix entry made by the package (organization) is replaced by a domainDNS one.
if [ "${1:-}" = "--reset" ] || ! ldapsearch -x -LLL -H "$url" -D "$admin" -w "$password" -s base -b "$suffix" "(objectClass=domainDNS)" dn 2>/dev/null | grep -q "^dn:"; then
  ldapdelete -x -H "$url" -D "$admin" -w "$password" -r "$suffix" 2>/dev/null || true
fi
rc=0
ldapadd -x -c -H "$url" -D "$admin" -w "$password" -f "$here/example.ldif" >/dev/null 2>/tmp/slapd-load.err || rc=$?
# 68: already exists (entries kept from an earlier run)
if [ "$rc" -ne 0 ] && grep -v "Already exists\|^ldap_add: \|^$\|additional info" /tmp/slapd-load.err | grep -q .; then
  cat /tmp/slapd-load.err >&2; exit 1
fi
echo "slapd: $url, $suffix, admin $admin"
