#!/usr/bin/env bash
# Installs what the deployment agent needs on a fresh Debian machine: Mono (with mono-service),
# the PowerShell tool as powershell.exe, and the two certificates in Mono's machine store.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono-service >/dev/null || ! command -v certmgr >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel mono-4.0-service >/dev/null
fi
[ -x .tools/pwsh/pwsh ] || dotnet tool install PowerShell --version 7.6.10 --tool-path .tools/pwsh
ln -sf pwsh .tools/pwsh/powershell.exe
stubs/make-certs.sh
