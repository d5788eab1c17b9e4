#!/usr/bin/env bash
# Starts a MariaDB server of its own on 127.0.0.1 (port $WSI_DB_PORT, default 3306, with fresh data
# under /tmp/wsi-mariadb-$port) unless one already answers there, then loads every db/*.sql in order.
set -euo pipefail
cd "$(dirname "$0")"
port=${WSI_DB_PORT:-3306}
data=/tmp/wsi-mariadb-$port
if ! mariadb-admin --protocol=tcp -h127.0.0.1 -P"$port" -uroot ping > /dev/null 2>&1; then
  rm -rf "$data" && mkdir -p "$data"
  mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=normal > /dev/null
  mariadbd --user=root --datadir="$data" --bind-address=127.0.0.1 --port="$port" \
    --socket="$data/mysqld.sock" --pid-file="$data/mysqld.pid" --skip-log-bin \
    --innodb-buffer-pool-size=64M > "$data/server.log" 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --protocol=tcp -h127.0.0.1 -P"$port" -uroot ping > /dev/null 2>&1 && break
    sleep 1
  done
fi
for f in *.sql; do
  mariadb --protocol=tcp -h127.0.0.1 -P"$port" -uroot < "$f"
done
