#!/usr/bin/env bash
# Installs (only where missing) and starts MariaDB and Redis on 127.0.0.1, and creates the user
# shop/shop with rights on the databases shop and shop_test. Safe to run again.
set -euo pipefail

need=()
command -v mariadbd >/dev/null 2>&1 || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
command -v redis-server >/dev/null 2>&1 || need+=(redis-server)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -q
  apt-get install -y -q --no-install-recommends "${need[@]}"
fi

if ! redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null 2>&1; then
  redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --save "" --appendonly no
fi

if ! mariadb-admin --protocol=socket ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  (mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >/tmp/mariadb.log 2>&1 &)
fi
for _ in $(seq 1 60); do
  mariadb-admin --protocol=socket ping >/dev/null 2>&1 && redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 && break
  sleep 1
done
mariadb-admin --protocol=socket ping >/dev/null
redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null

mariadb --protocol=socket <<'SQL'
CREATE USER IF NOT EXISTS 'shop'@'127.0.0.1' IDENTIFIED BY 'shop';
CREATE USER IF NOT EXISTS 'shop'@'localhost' IDENTIFIED BY 'shop';
GRANT ALL PRIVILEGES ON `shop`.* TO 'shop'@'127.0.0.1';
GRANT ALL PRIVILEGES ON `shop_test`.* TO 'shop'@'127.0.0.1';
GRANT ALL PRIVILEGES ON `shop`.* TO 'shop'@'localhost';
GRANT ALL PRIVILEGES ON `shop_test`.* TO 'shop'@'localhost';
FLUSH PRIVILEGES;
SQL
# The courier tracking stand-in (stubs/Courier) on 127.0.0.1:18089, as example/appsettings.json's LogisticConfig names it.
if ! curl -s -o /dev/null "http://127.0.0.1:18089/" 2>/dev/null; then
  nohup python3 "$(dirname "$0")/../stubs/Courier/courier.py" --port 18089 >/tmp/courier-standin.log 2>&1 &
  for _ in $(seq 1 20); do curl -s -o /dev/null "http://127.0.0.1:18089/" && break; sleep 0.25; done
fi
echo "services: MariaDB on 127.0.0.1:3306, Redis on 127.0.0.1:6379, courier tracking stand-in on 127.0.0.1:18089"
