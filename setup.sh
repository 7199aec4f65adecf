#!/usr/bin/env bash
# Installs what MelraBex needs (Mono, MariaDB), starts MariaDB, creates the database and its user,
# loads src/schema.sql and makes the attachment folders of src/App.config. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v mariadbd >/dev/null || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "${missing[@]}"
fi

mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql <<'SQL'
CREATE DATABASE IF NOT EXISTS melrabex;
CREATE USER IF NOT EXISTS 'melrabex'@'localhost' IDENTIFIED BY 'melrabex';
CREATE USER IF NOT EXISTS 'melrabex'@'127.0.0.1' IDENTIFIED BY 'melrabex';
GRANT ALL PRIVILEGES ON melrabex.* TO 'melrabex'@'localhost', 'melrabex'@'127.0.0.1';
SQL
mysql melrabex < src/schema.sql
mkdir -p /var/lib/melrabex/caf /var/lib/melrabex/boilercallletter
