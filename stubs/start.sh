#!/usr/bin/env bash
# Starts the MySQL server's stand-in on this machine, where each is not running yet: MariaDB (from
# Debian's mariadb-server) on 127.0.0.1:$MARIADB_PORT, and MySqlStandIn, the pass-through that the
# library connects to, on 127.0.0.1:$STANDIN_PORT. Creates the database user that the settings
# files name. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
MARIADB_PORT=${MARIADB_PORT:-3307}
STANDIN_PORT=${STANDIN_PORT:-3306}
DB_USER=${DB_USER:-testexec}
DB_PASSWORD=${DB_PASSWORD:-testexec}

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_for() { for _ in $(seq 1 120); do listening "$1" && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

if ! listening "$MARIADB_PORT"; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    nohup mysqld_safe --user=mysql --bind-address=127.0.0.1 --port="$MARIADB_PORT" >/tmp/mariadb.log 2>&1 &
    wait_for "$MARIADB_PORT"
fi

# root logs in over the socket only; the library comes over TCP with its own user.
mysql -uroot -e "CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
                 GRANT ALL PRIVILEGES ON *.* TO '$DB_USER'@'%'; FLUSH PRIVILEGES;"

if ! listening "$STANDIN_PORT"; then
    dotnet build "$here/MySqlStandIn" -c Release -o "$here/MySqlStandIn/bin/out" >/tmp/mysql-standin-build.log 2>&1 \
        || { cat /tmp/mysql-standin-build.log >&2; exit 1; }
    nohup dotnet "$here/MySqlStandIn/bin/out/MySqlStandIn.dll" "$STANDIN_PORT" "$MARIADB_PORT" >/tmp/mysql-standin.log 2>&1 &
    wait_for "$STANDIN_PORT"
fi
echo "MySQL stand-in ready on 127.0.0.1:$STANDIN_PORT"
