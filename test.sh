#!/usr/bin/env bash
# Compila la dll y pasa las pruebas en un checkout limpio.
# Instala el servidor FTP de Debian (python3-pyftpdlib); las pruebas arrancan y paran ellas mismas
# el FTP y el sustituto del servicio web (stubs/socrates_server.py).
set -euo pipefail
cd "$(dirname "$0")"
if ! /usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null; then
    apt-get update
    apt-get install -y python3-pyftpdlib
fi
dotnet test tests/Socrates.Tests
