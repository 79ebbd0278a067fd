#!/usr/bin/env bash
# Starts the local MariaDB server and makes the test database and user that the tests' settings name.
set -euo pipefail
if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (service mariadb start || (mysqld_safe >/dev/null 2>&1 &)) || true
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS ralte_test;
CREATE USER IF NOT EXISTS 'ralte'@'localhost' IDENTIFIED BY 'ralte';
CREATE USER IF NOT EXISTS 'ralte'@'127.0.0.1' IDENTIFIED BY 'ralte';
GRANT ALL PRIVILEGES ON ralte_test.* TO 'ralte'@'localhost';
GRANT ALL PRIVILEGES ON ralte_test.* TO 'ralte'@'127.0.0.1';
FLUSH PRIVILEGES;
-- MySql.Data (Util's MySqlSequence) reads SHOW COLLATION and fails on the NULL ids of MariaDB 10.10+.
SET GLOBAL old_mode = CONCAT_WS(',', NULLIF(@@global.old_mode, ''), 'NO_NULL_COLLATION_IDS');
SQL
