#!/usr/bin/env bash
# SQL Server stand-in: starts it on localhost,14330 with every database of the suite, made from the schema scripts
# beside the parts that use them when their files under the data folder ($1, default stubs/SqlServer/data) do not exist yet.
# Extra arguments go to the stand-in (e.g. --database Company1=UP_OnLineAPI/sql/Company.sql,my-rows.sql).
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
data="${1:-$root/stubs/SqlServer/data}"
shift || true
cert="$(bash "$root/stubs/SqlServer/make-cert.sh")"
exec dotnet run --project "$root/stubs/SqlServer/SqlServer.csproj" -- --port 14330 --data "$data" \
  --cert "$cert/server.crt" --key "$cert/server.key" --login k2admin:K2admin.2026 \
  --database MagoSystem="$root/K2_ServerAPI/sql/MagoSystem.sql" \
  --database K2Config="$root/K2_ServerAPI/sql/K2Config.sql" \
  --database Company1="$root/UP_OnLineAPI/sql/Company.sql" \
  --database LocalDB="$root/LicencePortal/App_Data/LocalDB.sql" "$@"
