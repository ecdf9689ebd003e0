#!/bin/bash
# Builds the solution and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build EnterpriseLibs.sln -nologo -v q
dotnet test EnterpriseLibs.sln --no-build -nologo
