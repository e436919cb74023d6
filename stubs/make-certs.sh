#!/usr/bin/env bash
# Makes the two self-signed certificates the deployment agent asks the machine's "My" store for:
# "Octopus Tentacle" (the agent's own) and "Octopus Portal" (the only caller it accepts, used by the
# stand-in caller), and puts both, with their keys, into Mono's machine store. Run once per machine.
set -euo pipefail
dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
for name in "Octopus Tentacle" "Octopus Portal"; do
    if certmgr -list -c -m My 2>/dev/null | grep -q "CN=$name\$"; then
        echo "$name: already in the store"
        continue
    fi
    file="$dir/${name// /_}"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$name" -keyout "$file.key" -out "$file.crt" 2>/dev/null
    openssl pkcs12 -export -in "$file.crt" -inkey "$file.key" -out "$file.pfx" \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:agent
    certmgr -add -c -m My "$file.crt" >/dev/null
    certmgr -importKey -c -m -p agent My "$file.pfx" >/dev/null
    echo "$name: added to the store"
done
